/*
 * Supplies the placeholder fillers for the certification-year start mails, in two sets.
 * InitialiseFillers offers one candidate built from the whole context, and
 * InitialisePersonalisedFillers offers salutation/signature and personalised-data fillers built
 * from the context's ResourceLookup. Both methods pass their candidates, with the template's
 * placeholder names, to BOMail.FindMatchingFillers and return its result unchanged. The class only
 * implements the initialiser interface and builds no mail sender itself.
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
    /// MailHandler für die Zertifizierungsjahr-Beginn-Mails
    /// </summary>
    [ComVisible(true)]
    public class CalendarYearlyBeginMailFactory : IPlaceholderFillerInitialiser<CalendarYearlyBeginContext>
    {
        #region IPlaceholderFillerInitialiser<CalendarYearlyBeginContext> Member

        /// <summary>
        /// Zuordnen der Platzhalter-Klassen
        /// </summary>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, CalendarYearlyBeginContext context, Veldabex.BizObjects.ItemBooking.IActionExecutingUser executingUser)
        {
            // The filler is constructed anew on every call, so no filler instance is shared
            // between two mails.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> { new CalendarYearlyCertificationPlaceholderFiller(context) });
        }

        /// <summary>
        /// Zuordnen der PlatzhalterKlassen für personalisierte Mails
        /// </summary>
        /// <param name="templatePlaceholders"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, CalendarYearlyBeginContext context)
        {
            // context.ResourceLookup is read while the list is built, so a null context throws
            // NullReferenceException here rather than an ArgumentNullException.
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
