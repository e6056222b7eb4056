/*
 * Selects the placeholder fillers for year status reset mails. Candidates are built from the
 * context and filtered by BOMail.FindMatchingFillers against the template's placeholders.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// A IPlaceholderFiller initialiser for the DTO YearStatusResetContext
    /// </summary>
    /// 
    /// <seealso cref="Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFillerInitialiser{T}"/>
    [ComVisible(true)]
    public class YearStatusResetMailFactory : IPlaceholderFillerInitialiser<IYearStatusResetContext>
    {
        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, IYearStatusResetContext context, IActionExecutingUser executingUser)
        {
            // The reset filler receives the whole context, while the mandator name filler receives
            // only the name.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>()
            {
                new YearStatusResetPlaceholderFiller(context),
                new MandatorNamePlaceholderFiller(context.MandatorName),
            });
        }

        /// <summary>
        /// The personalised candidates are salutation and signature plus personalised data, both
        /// built from the context's resource lookup.
        /// </summary>
        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, IYearStatusResetContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>()
            {
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                new PersonalisedDataPlaceholderFiller(context.ResourceLookup, true, true),
            });
        }
    }
}
