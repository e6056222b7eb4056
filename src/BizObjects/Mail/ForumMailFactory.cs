/*
 * Builds senders and placeholder fillers for forum mails. GetMailSender checks its arguments and
 * returns a ForumMailSender that gets this factory together with the template name and context.
 * The two Initialise methods build candidate fillers from the same IForumContext and leave the
 * selection to BOMail.FindMatchingFillers. Unlike ItemMailFactory and ModuleMailFactory, this
 * class offers GetMailSender without implementing IMailSenderFactory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Mail.Senders;


namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// MailHandler für die Foren-Mails
    /// </summary>
    [ComVisible(true)]
    public class ForumMailFactory : IPlaceholderFillerInitialiser<IForumContext>
    {
        #region MailSender

        /// <summary>
        /// generiert einen MailSender
        /// </summary>
        /// <param name="mailTemplateName">Name des Mail-Templates</param>
        /// <param name="context">Template-spezifische Daten, die im Mail-Template und später im MailSender verwendet werden</param>
        /// <returns>Mailsender, den man mit Execute() ausführen kann</returns>
        public IMailSender GetMailSender(string mailTemplateName, IForumContext context)
        {

            if (mailTemplateName == null)
            {
                throw new System.ArgumentNullException("mailTemplateName");
            }
            // The check also covers ExecutingUser and AffectedUser, and if either is null the
            // exception still names "context", so the message does not say which part is missing.
            if (context == null || context.ExecutingUser == null || context.AffectedUser == null)
            {
                throw new System.ArgumentNullException("context");
            }

            // A new sender is created on each call, and the factory keeps no state between calls.
            return new ForumMailSender(mailTemplateName, context, this);
        }

        #endregion


        /// <summary>
        /// Zuordnen der Platzhalter-Klassen
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, IForumContext context, Veldabex.BizObjects.ItemBooking.IActionExecutingUser executingUser)
        {
            // Both candidates are built from the same context, and which of them are returned
            // depends on the placeholder names given to FindMatchingFillers.
            return BOMail.FindMatchingFillers(templatePlaceholders, new System.Collections.Generic.List<IPlaceholderFiller> { new ForumPlaceholderFiller(context), new ForumReportPlaceholderFiller(context) });
        }

        /// <summary>
        /// Zuordnen der Platzhalter-Klassen für personalisierte Mails
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, IForumContext context)
        {
            // Unlike the other factories in this set, the personalised-data filler here gets two
            // extra boolean arguments (false, true), so anyone copying this method from or to
            // another factory must keep or drop them on purpose.
            return BOMail.FindMatchingFillers(templatePlaceholders,
                new List<IPlaceholderFiller>
                {
                    new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                    new PersonalisedDataPlaceholderFiller(context.ResourceLookup, false, true),
                }
            );
        }
    }
}
