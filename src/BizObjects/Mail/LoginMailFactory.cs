/*
 * Builds senders and placeholder fillers for user login mails. GetMailSender checks its arguments
 * and, depending on hasAffectedUser, returns either a LoginTokenMailSender or a LoginMailSender,
 * and each sender holds this factory. InitialiseFillers draws its three candidates from different
 * parts of the ILoginData: the affected user, the whole context, and the mandator name inside
 * TokenData. The personalised set uses only ResourceLookup.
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
    /// MailHandler für die Benutzer-login-Mails
    /// </summary>
    [ComVisible(true)]
    public class LoginMailFactory : IPlaceholderFillerInitialiser<ILoginData>
    {
        #region MailSender

        /// <summary>
        /// generiert einen MailSender
        /// </summary>
        /// <param name="mailTemplateName">Name des Mail-Templates</param>
        /// <param name="context">Template-spezifische Daten, die im Mail-Template und später im MailSender verwendet werden</param>
        /// <returns>Mailsender, den man mit Execute() ausführen kann</returns>
        public IMailSender GetMailSender(string mailTemplateName, ILoginData context, bool hasAffectedUser)
        {
            if (mailTemplateName == null)
            {
                throw new System.ArgumentNullException("mailTemplateName");
            }
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            // The flag alone chooses the sender: true yields LoginTokenMailSender and false yields
            // LoginMailSender, and the context's contents play no part in this choice.
            if (hasAffectedUser)
                return new LoginTokenMailSender(mailTemplateName, context, this);
            return new LoginMailSender(mailTemplateName, context, this);
        }

        #endregion


        /// <summary>
        /// Zuordnen der Platzhalter-Klassen
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, ILoginData context, Veldabex.BizObjects.ItemBooking.IActionExecutingUser executingUser)
        {
            // context.TokenData is dereferenced while the candidate list is built, so it must be
            // non-null whenever this method runs, even if the template uses no mandator
            // placeholder; otherwise a NullReferenceException is thrown before FindMatchingFillers
            // is reached.
            return BOMail.FindMatchingFillers(templatePlaceholders, new System.Collections.Generic.List<IPlaceholderFiller> {new LoginPlaceholderFiller(context.AffectedUser), new LoginTokenPlaceholderFiller(context), new MandatorNamePlaceholderFiller(context.TokenData.MandatorName)});
        }

        /// <summary>
        /// Zuordnen der PlatzhalterKlassen für personalisierte Mails
        /// </summary>
        /// <param name="templatePlaceholders"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, ILoginData context)
        {
            // The same personalised pair as in most factories here, and both fillers take only
            // ResourceLookup.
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
