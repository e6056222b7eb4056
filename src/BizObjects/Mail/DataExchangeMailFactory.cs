/*
 * Creates senders and placeholder fillers for data exchange mails. GetMailSender validates its
 * inputs and returns a DataExchangeMailSender that holds this factory. The factory supplies two
 * general fillers built from the context and two personalised ones built from its resource lookup,
 * and passes each list to BOMail.FindMatchingFillers with the template's placeholder names.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Mail.Senders;
using Veldabex.BizObjects.ItemBooking;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class DataExchangeMailFactory : IPlaceholderFillerInitialiser<IDataExchangeContext>
    {
        public IMailSender GetMailSender(string mailTemplateName, IDataExchangeContext context)
        {
            // A null template name is rejected first, before the context is checked.
            if (mailTemplateName == null)
	        {
                throw new ArgumentNullException("mailTemplateName");
	        }
	        // A null context, or a context without CurrentUser or AffectedUser, raises
	        // ArgumentNullException naming context, so the exception does not say which part is
	        // missing.
	        if (context == null ||
                context.CurrentUser == null ||
                context.AffectedUser == null)
	        {
                throw new ArgumentNullException("context");
	        }

            return new DataExchangeMailSender(mailTemplateName, context, this);
        }

        #region IPlaceholderFillerInitialiser<IDataExchangeContext> Members

        public System.Collections.Generic.List<Placeholders.IPlaceholderFiller> InitialiseFillers(
            System.Collections.Generic.List<string> templatePlaceholders,
            BizObjects.Mail.ContextData.IDataExchangeContext context,
            IActionExecutingUser executingUser)
        {
            // Both fillers read the same context; which of them are returned depends on
            // FindMatchingFillers and the template placeholders.
            var fillers = new List<IPlaceholderFiller> {
                new DataExchangePlaceholderFiller(context),
                new DataExchangeEmailJobPlaceholderFiller(context),
            };

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        public System.Collections.Generic.List<Placeholders.IPlaceholderFiller> InitialisePersonalisedFillers(
            System.Collections.Generic.List<string> templatePlaceholders,
            BizObjects.Mail.ContextData.IDataExchangeContext context)
        {
            // This dereferences context, so a null context throws NullReferenceException here,
            // whereas GetMailSender checks for it explicitly.
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                new PersonalisedDataPlaceholderFiller(context.ResourceLookup, false, true)};

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion
    }
}
