/*
 * Builds coordinated senders and placeholder fillers for module notification mails. GetMailSender
 * follows the same path as ItemMailFactory: argument checks, then a MessagePlaceholderCombiner
 * holding the context, this factory and a new ActionExecutingUser, then a CoordinatedMailSender
 * around it, but without custom recipients. The combiner gets this factory, and the Initialise
 * methods below are what the class supplies for IPlaceholderFillerInitialiser.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Mail.Senders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// MailHandler für die Modul-Benachrichtigungs-Mails
    /// </summary>
    [ComVisible(true)]
    public class ModuleMailFactory : IMailSenderFactory<IModuleNotificationContext>, IPlaceholderFillerInitialiser<IModuleNotificationContext>
    {
        #region IMailSenderFactory<IModuleNotificationContext> Member

        /// <summary>
        /// generiert einen MailSender
        /// </summary>
        /// <param name="mailTemplateName">Name des Mail-Templates</param>
        /// <param name="context">Template-spezifische Daten, die im Mail-Template und später im MailSender verwendet werden</param>
        /// <returns>Mailsender, den man mit Execute() ausführen kann</returns>
        public IMailSender GetMailSender(string mailTemplateName, IModuleNotificationContext context)
        {
            // Both checks run before any object is built, so a rejected call leaves no combiner or
            // sender behind.
            if (mailTemplateName == null)
            {
                throw new System.ArgumentNullException("mailTemplateName");
            }
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            // A new ActionExecutingUser is created for each sender rather than taken from the
            // caller.
            var placeholderCombiner = new MessagePlaceholderCombiner<IModuleNotificationContext>(context, this, new ActionExecutingUser());

            // No customRecipients argument is given, so the sender gets that parameter's default
            // value. Unlike ItemMailFactory, no alternate manager is added as CC here.
            return new CoordinatedMailSender(mailTemplateName, context, placeholderCombiner);

         
        }

        #endregion

        /// <summary>
        /// Zuordnen der Platzhalter-Klassen
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, IModuleNotificationContext context, Veldabex.BizObjects.ItemBooking.IActionExecutingUser executingUser)
        {
            // A single candidate built from the whole context, and FindMatchingFillers decides,
            // from the template's placeholder names, what is returned.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> { new ModuleNotificationPlaceholderFiller(context) });
        }

        /// <summary>
        /// Zuordnen der PlatzhalterKlassen für personalisierte Mails
        /// </summary>
        /// <param name="templatePlaceholders"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, IModuleNotificationContext context)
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
