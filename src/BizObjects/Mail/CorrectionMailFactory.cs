/*
 * Creates senders and placeholder fillers for correction mails. GetMailSender returns a
 * CorrectionMailSender that is given this factory together with the template name and context. The
 * factory also builds a general filler list from the context and a personalised list from its
 * resource lookup, and passes each list to BOMail.FindMatchingFillers with the template's
 * placeholder names.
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
    public class CorrectionMailFactory : IPlaceholderFillerInitialiser<ICorrectionContext>
    {
        /// <summary>
        /// Throws ArgumentNullException for a null template name; context is handed on as given.
        /// </summary>
        public IMailSender GetMailSender(string mailTemplateName, ICorrectionContext context)
        {
            if (mailTemplateName == null)
            {
                throw new ArgumentNullException ("mailTemplateName");
            }

            return new CorrectionMailSender(mailTemplateName, context, this);
        }
        #region IPlaceholderFillerInitialiser<ICorrectionContext> Members

        /// <summary>
        /// The only general candidate is a CorrectionPlaceholderFiller over the context.
        /// </summary>
        public System.Collections.Generic.List<Placeholders.IPlaceholderFiller> InitialiseFillers(
            System.Collections.Generic.List<string> templatePlaceholders,
            BizObjects.Mail.ContextData.ICorrectionContext context,
            IActionExecutingUser executingUser
            )
        {
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new CorrectionPlaceholderFiller(context)};

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion

        #region IPlaceholderFillerInitialiser<ICorrectionContext> Members


        /// <summary>
        /// Reading context.ResourceLookup throws NullReferenceException if context is null, before
        /// any matching runs; both candidates receive the same lookup.
        /// </summary>
        public System.Collections.Generic.List<Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, BizObjects.Mail.ContextData.ICorrectionContext context)
        {
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                new PersonalisedDataPlaceholderFiller(context.ResourceLookup, false, true) };

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion
    }
}
