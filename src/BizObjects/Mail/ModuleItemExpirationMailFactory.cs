/*
 * Supplies placeholder fillers for module item expiration mails. InitialiseFillers offers five
 * candidates, several of them built from single values of the context instead of the whole
 * context, and BOMail.FindMatchingFillers chooses from them by the template's placeholder names.
 * The personalised set rests on ResourceLookup again. No mail sender is built here.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Mail.Senders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// MailHandler für die Modulangebot-Ablauf-Mails
    /// </summary>
    [ComVisible(true)]
    public class ModuleItemExpirationMailFactory : IPlaceholderFillerInitialiser<IModuleItemExpirationContext>
    {
        #region IPlaceholderFillerInitialiser<IModuleItemExpirationContext> Member

        /// <summary>
        /// Zuordnen der Platzhalter-Klassen
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, IModuleItemExpirationContext context, Veldabex.BizObjects.ItemBooking.IActionExecutingUser executingUser)
        {
            // All five candidates are constructed on each call before any matching, so every
            // context property used here (ItemName, StartOfCertification, EndOfCertification,
            // MandatorName, ResourceLookup) is read even for templates that use none of them.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> 
            { 
                new ModuleItemExpirationPlaceholderFiller(context),
                new CalendarYearlyCertificationPlaceholderFiller(context.ItemName, context.StartOfCertification, context.EndOfCertification),
                new MandatorNamePlaceholderFiller(context.MandatorName),
                new LinkCertificationOverviewsPlaceholderFiller(context.ResourceLookup),
                new ItemNamePlaceholderFiller(context.ItemName),
            });
        }

        /// <summary>
        /// Zuordnen der PlatzhalterKlassen für personalisierte Mails
        /// </summary>
        /// <param name="templatePlaceholders"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, IModuleItemExpirationContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders,
                new List<IPlaceholderFiller>
                {
                    new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                    new PersonalisedDataPlaceholderFiller(context.ResourceLookup),
                }
            );
        }
        #endregion
    }
}
