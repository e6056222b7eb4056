/*
 * Selects the placeholder fillers for mails about an updated WBT reimport. The general set covers
 * the update information and the item name taken from the context. The personalised set covers
 * salutation, signature and per-recipient data. Both sets go through BOMail.FindMatchingFillers,
 * so only fillers with at least one placeholder in the template are returned.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// A IPlaceholderFiller initialiser for the DTO IWbtReImportUpdateInformationContext
    /// </summary>
    ///
    /// <seealso cref="Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFillerInitialiser{T}"/>
    [ComVisible(true)]
    public class WbtReImportUpdateInformationFactory : IPlaceholderFillerInitialiser<IWbtReImportUpdateInformationContext>
     {

        #region Public Methods and Operators
        ///<subsummary>
        ///this functions returns a filled list of filler objects in dependance to a given template
        /// </subsummary>
        ///
        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, IWbtReImportUpdateInformationContext context, IActionExecutingUser executingUser)
        {
            // An empty placeholder list yields an empty result, because no filler can intersect
            // it.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>()
            {
                new WbtUpdateInfoPlaceholderFiller(context.WbtUpdateInfo),
                new ItemNamePlaceholderFiller(context.ItemName),
            });
        }

        /// <summary>
        /// Builds the same personalised candidates as the other initialisers from the context's
        /// resource lookup.
        /// </summary>
        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, IWbtReImportUpdateInformationContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>()
            {
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                new PersonalisedDataPlaceholderFiller(context.ResourceLookup, true, true),
            });
        }
        #endregion

    }
}
