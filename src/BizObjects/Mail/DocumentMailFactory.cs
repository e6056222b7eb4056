/*
 * Creates coordinated senders and placeholder fillers for document notification mails.
 * GetMailSender wraps the context, this factory and a new ActionExecutingUser in a
 * MessagePlaceholderCombiner, then hands that to a CoordinatedMailSender. General fillers come
 * from the document context and personalised ones from its resource lookup, and each list is
 * passed to BOMail.FindMatchingFillers with the template's placeholder names.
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
    public class DocumentMailFactory : IPlaceholderFillerInitialiser<IDocumentContext>
    {
        #region Constructors

        /// <summary>
        /// Leaves _customPlaceholder null and _sendToManyReceivers false.
        /// </summary>
        public DocumentMailFactory() { }

        /// <summary>
        /// customPlaceholder is a nullable key/value pair; sendToManyReceivers defaults to false
        /// when omitted.
        /// </summary>
        public DocumentMailFactory(KeyValuePair<string, string>? customPlaceholder, bool sendToManyReceivers = false)
        {
            _customPlaceholder = customPlaceholder;
            _sendToManyReceivers = sendToManyReceivers;
        }

        #endregion

        private KeyValuePair<string, string>? _customPlaceholder;
        private bool _sendToManyReceivers;

        public IMailSender GetMailSender(string mailTemplateName, IDocumentContext context)
        {
            // Only the template name is validated; context is passed on as given.
            if (mailTemplateName == null)
            {
                throw new ArgumentNullException("mailTemplateName");
            }
            
            // A fresh ActionExecutingUser is created for each sender rather than taken from the
            // caller.
            var messagePlaceholderCombiner = new MessagePlaceholderCombiner<IDocumentContext>(context, this, new ActionExecutingUser());
            
            return new CoordinatedMailSender(mailTemplateName, context, messagePlaceholderCombiner);
        }

        #region IPlaceholderFillerInitialiser<IDocumentContext> Members
        
        public System.Collections.Generic.List<Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFiller> InitialiseFillers(
            System.Collections.Generic.List<string> templatePlaceholders,
            BizObjects.Mail.ContextData.IDocumentContext context,
            IActionExecutingUser executingUser
            )
        {
            // A single DocumentNotificationPlaceholderFiller over the context is the only general
            // candidate.
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new DocumentNotificationPlaceholderFiller(context) };
            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion

        #region IPlaceholderFillerInitialiser<IDocumentContext> Members


        public System.Collections.Generic.List<Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, BizObjects.Mail.ContextData.IDocumentContext context)
        {
            // Only the salutation and signature filler is offered for personalised matching.
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup) };

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion
    }
}
