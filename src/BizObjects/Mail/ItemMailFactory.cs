/*
 * Builds coordinated senders and placeholder fillers for item booking action mails. GetMailSender
 * validates its input, wraps the context, this factory and a new ActionExecutingUser in a
 * MessagePlaceholderCombiner, and hands that combiner to a CoordinatedMailSender. When the context
 * names an alternate manager, that user is added as a CC recipient. InitialiseFillers passes its
 * executing-user parameter to all three of its candidates, while the personalised set depends only
 * on the context's ResourceLookup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking.Actions;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Mail.Senders;
using Veldabex.BizObjects.ItemBooking;


namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// MailHandler für die Angebots-Mails
    /// </summary>
    [ComVisible(true)]
    public class ItemMailFactory : IMailSenderFactory<IItemActionContext>, IPlaceholderFillerInitialiser<IItemActionContext>
    {
        #region IMailSenderFactory<IItemActionContext> Member

        /// <summary>
        /// generiert einen MailSender
        /// </summary>
        /// <param name="mailTemplateName">Name des Mail-Templates</param>
        /// <param name="context">Template-spezifische Daten, die im Mail-Template und später im MailSender verwendet werden</param>
        /// <returns>Mailsender, den man mit Execute() ausführen kann</returns>
        public IMailSender GetMailSender(string mailTemplateName, IItemActionContext context)
        {
            if (mailTemplateName == null)
            {
                throw new System.ArgumentNullException("mailTemplateName");
            }
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            // Each sender gets its own fresh ActionExecutingUser, and the same
            // IActionExecutingUser type is what InitialiseFillers takes as its third parameter.
            var placeholderCombiner = new MessagePlaceholderCombiner<IItemActionContext>(context, this, new ActionExecutingUser());
            
            // Stays null when AlternateManagerId has no value, and in that case the sender is
            // created with no custom recipients.
            CustomMailRecipients customRecipients = null;

            if (context.AlternateManagerId.HasValue)
            {
                customRecipients = new CustomMailRecipients();
                // The recipient is registered with a resource-key string, the CC type and the
                // manager's user id; for example, an AlternateManagerId of 42 adds user 42 as a CC
                // recipient.
                customRecipients.AddUniqueRecipientByUserId("AdminTool.General.Lists.RecipientType.AlternateManager", Core.Enums.MailRecipientType.CC, context.AlternateManagerId.Value);

            }

            // customRecipients is passed by name, so any optional parameters declared before it
            // keep their default values.
            return new CoordinatedMailSender(mailTemplateName, context, placeholderCombiner, customRecipients: customRecipients);


        }

        #endregion

        /// <summary>
        /// Zuordnen der Platzhalter-Klassen
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, IItemActionContext context, Veldabex.BizObjects.ItemBooking.IActionExecutingUser executingUser)
        {
            // The executing user reaches all three candidates, and
            // UserOrderingContentPlaceholderFiller is built from that user alone, without the
            // context.
            return BOMail.FindMatchingFillers(templatePlaceholders, new System.Collections.Generic.List<IPlaceholderFiller> { new ItemBookingApprovalPlaceholderFiller(context, executingUser), new UserOrderingContentPlaceholderFiller(executingUser), new ItemRejectPlaceholderFiller(context, executingUser) });
        }

        /// <summary>
        /// Zuordnen der PlatzhalterKlassen für personalisierte Mails
        /// </summary>
        /// <param name="templatePlaceholders"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, IItemActionContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders,
                new List<IPlaceholderFiller>
                {
                    new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                    new PersonalisedDataPlaceholderFiller(context.ResourceLookup),
                }
            );
        }
    }
}
