/*
 * Holds two shared comparers for education offers: one for the admin view model, one for the data
 * object. The view comparer lets ItemComparer check the common item fields, then adds offer
 * settings and the assigned module and target-group dictionaries. The data comparer looks only at
 * scalar columns. Each comparer is created once in a static field and exposed through a read-only
 * property.
 */
using System.Linq;
using System.Collections.Generic;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public static class EduOfferComparer {
        private static readonly IEqualityComparer<EduOfferModel> ViewModelComparerInstance = new EduOfferModelViewComparer();


        public static IEqualityComparer<EduOfferModel> ViewComparer {
            get { return ViewModelComparerInstance; }
        }

        private sealed class EduOfferModelViewComparer : IEqualityComparer<EduOfferModel> {
            public bool Equals(EduOfferModel x, EduOfferModel y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null) {
                    return false;
                }
                if (y == null) {
                    return false;
                }
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                // The dictionaries are compared by content, and their key lists are then passed
                // through AreListsEqual again. The ?. operators turn a null dictionary into a null
                // list instead of throwing.
                return ItemComparer.ViewComparer.Equals(x, y)
                       && x.IsMandatory == y.IsMandatory
                       && x.MandatorId == y.MandatorId
                       && x.SortOrder == y.SortOrder
                       && ValueEquality.AreNullableIntsEqual(x.Version, y.Version)
                       && ValueEquality.AreDictionariesEqual(x.ModulesAssigned, y.ModulesAssigned)
                       && ValueEquality.AreListsEqual(x.ModulesAssigned?.Keys.ToList(), y.ModulesAssigned?.Keys.ToList(), true)
                       && ValueEquality.AreDictionariesEqual(x.TargetGroupsAssigned, y.TargetGroupsAssigned)
                       && ValueEquality.AreListsEqual(x.TargetGroupsAssigned?.Keys.ToList(),
                           y.TargetGroupsAssigned?.Keys.ToList(), false);
            }

            /// <summary>
            /// Only the dictionary keys are hashed, and a null dictionary is replaced by an empty
            /// key sequence. Models whose dictionaries hold the same keys therefore hash alike
            /// whatever their values, which is consistent with Equals.
            /// </summary>
            public int GetHashCode(EduOfferModel obj) {
                return HashUtilities.CombineHashCodes(
                    ItemComparer.ViewComparer.GetHashCode(obj),
                    obj.IsMandatory,
                    obj.MandatorId,
                    obj.SortOrder,
                    obj.Version.GetHashCode(),
                    HashUtilities.HashEnumerableValues(obj.ModulesAssigned?.Keys ?? Enumerable.Empty<System.Guid>()),
                    HashUtilities.HashEnumerableValues(
                        obj.TargetGroupsAssigned?.Keys ?? Enumerable.Empty<int>()));
            }
        }


        /// <summary>
        /// Placed next to the view comparer but unrelated to it: it compares the data object type
        /// and shares no state with the view comparer.
        /// </summary>
        private static readonly IEqualityComparer<EduOffer> DataComparerInstance = new EduOfferDataComparer();

        public static IEqualityComparer<EduOffer> DataComparer {
            get { return DataComparerInstance; }
        }

        private sealed class EduOfferDataComparer : IEqualityComparer<EduOffer> {
            public bool Equals(EduOffer x, EduOffer y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null) {
                    return false;
                }
                if (y == null) {
                    return false;
                }
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                // Weight is compared here although the view comparer has no such field, while the
                // module and target-group assignments are not part of this comparison.
                return x.Id == y.Id
                       && x.IsMandatory == y.IsMandatory
                       && x.MandatorId == y.MandatorId
                       && x.SortOrder == y.SortOrder
                       && x.Weight == y.Weight
                       && x.Version == y.Version;
            }

            /// <summary>
            /// Hashes exactly the six values Equals compares, only listed in a different order.
            /// </summary>
            public int GetHashCode(EduOffer obj) {
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    obj.SortOrder,
                    obj.IsMandatory,
                    obj.MandatorId.GetHashCode(),
                    obj.Weight,
                    obj.Version);
            }
        }
    }
}
