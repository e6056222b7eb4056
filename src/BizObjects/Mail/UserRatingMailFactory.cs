/*
 * Supplies placeholder fillers for user-rating mails. The shared pass uses the rating and
 * rating-module-availability fillers, and the personalised pass uses the salutation/signature and
 * personalised-data fillers. Each list is handed with the template's keys to
 * BOMail.FindMatchingFillers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail {
    [ComVisible(true)]
    public class UserRatingMailFactory : IPlaceholderFillerInitialiser<IUserRatingContext> {
        /// <summary>
        /// Passed as the personalised-data filler's second argument, where the other factories pass
        /// true or the negated many-receivers flag; defaults to false.
        /// </summary>
        private bool _forceGenderSalutation;

        public UserRatingMailFactory(bool forceGenderSalutation = false) {
            _forceGenderSalutation = forceGenderSalutation;
        }

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, IUserRatingContext context, IActionExecutingUser executingUser) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> {
                new UserRatingPlaceholderFiller(context), new UserRatingModuleAvailablePlaceholderFiller(context)
            });
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, IUserRatingContext context) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> {
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup), new PersonalisedDataPlaceholderFiller(context.ResourceLookup, _forceGenderSalutation, true)
            });
        }
    }
}
