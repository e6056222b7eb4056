/*
 * Carries two rating restriction flags for an item: HasRating, fixed when the object is built, and
 * HasRatingAvailabilityPeriodExpired, which can be set at any time afterwards.
 */
namespace Veldabex.BizObjects.Ratings.UserItemRating {
    public class ItemRatingRestrictions {

        public bool HasRatingAvailabilityPeriodExpired {
            get; set;
        }

        /// <summary>
        /// Leaves HasRating false, because HasRating has no setter.
        /// </summary>
        public ItemRatingRestrictions() {
        }

        private bool _hasRating;
        /// <summary>
        /// The only way to make HasRating true; it cannot be changed after construction.
        /// </summary>
        public ItemRatingRestrictions(bool HasRating) {
            _hasRating = HasRating;
        }

        public bool HasRating {
            get {
                return _hasRating;
            }
        }
    }
}
