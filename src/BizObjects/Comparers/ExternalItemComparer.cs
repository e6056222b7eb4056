/*
 * Holds two shared comparers for external learning items: one for the admin view model and one for
 * the data object. The view comparer lets ItemComparer check the common item fields, then adds the
 * external item's text, date, version and category fields. The data comparer compares the data
 * object's Id and its own columns directly. Strings are compared through ValueEquality and
 * nullable Guids and ints through its nullable helpers.
 */
using System.Collections.Generic;
using Veldabex.Core.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public static class ExternalItemComparer {
        private static readonly IEqualityComparer<ExternalItemModel> ViewModelComparerInstance =
            new ExternalItemModelViewComparer();

        public static IEqualityComparer<ExternalItemModel> ViewComparer {
            get { return ViewModelComparerInstance; }
        }

        /// <summary>
        /// Several properties here have counterparts in the data comparer under other names, for
        /// example LearningTarget in the view model and Target in the data object.
        /// </summary>
        private sealed class ExternalItemModelViewComparer : IEqualityComparer<ExternalItemModel> {
            public bool Equals(ExternalItemModel x, ExternalItemModel y) {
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

                // The shared item fields are checked first through ItemComparer, and only then are
                // the external item's own fields compared. Dates are compared with ==, so two
                // values that differ by even one tick are unequal.
                return ItemComparer.ViewComparer.Equals(x, y)
                       && ValueEquality.AreStringsEqual(x.LearningContent, y.LearningContent)
                       && x.ItemType == y.ItemType
                       && x.StartDate == y.StartDate
                       && x.EndDate == y.EndDate
                       && ValueEquality.AreStringsEqual(x.LearningTarget, y.LearningTarget)
                       && ValueEquality.AreStringsEqual(x.Location, y.Location)
                       && ValueEquality.AreStringsEqual(x.CourseUnits, y.CourseUnits)
                       && ValueEquality.AreStringsEqual(x.Organizer, y.Organizer)
                       && ValueEquality.AreNullableIntsEqual(x.Version, y.Version)
                       && ValueEquality.AreNullableGuidsEqual(x.ExternalItemCategoryId, y.ExternalItemCategoryId);
            }

            /// <summary>
            /// LearningContent is compared in Equals but not hashed. Equal models still share a
            /// hash code, and models that differ only in learning content collide.
            /// </summary>
            public int GetHashCode(ExternalItemModel obj) {
                return HashUtilities.CombineHashCodes(
                    ItemComparer.ViewComparer.GetHashCode(obj),
                    HashUtilities.HashString(obj.LearningTarget),
                    obj.ItemType.GetHashCode(),
                    obj.StartDate.GetHashCode(),
                    obj.EndDate.GetHashCode(),
                    HashUtilities.HashString(obj.Location),
                    HashUtilities.HashString(obj.CourseUnits),
                    HashUtilities.HashString(obj.Organizer),
                    obj.Version.GetHashCode(),
                    obj.ExternalItemCategoryId.GetHashCode());
            }
        }


        /// <summary>
        /// Kept apart from the view comparer: it compares the data object type, and the two
        /// comparers share no state.
        /// </summary>
        private static readonly IEqualityComparer<ExternalItem> DataComparerInstance = new ExternalItemDataComparer();

        public static IEqualityComparer<ExternalItem> DataComparer {
            get { return DataComparerInstance; }
        }

        /// <summary>
        /// Unlike the view comparer, this one compares Id directly and does not use ItemComparer.
        /// </summary>
        private sealed class ExternalItemDataComparer : IEqualityComparer<ExternalItem> {
            public bool Equals(ExternalItem x, ExternalItem y) {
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

                // Version is compared with plain == here, while the category id goes through
                // AreNullableGuidsEqual.
                return x.Id == y.Id
                       && x.StartDate == y.StartDate
                       && x.EndDate == y.EndDate
                       && ValueEquality.AreStringsEqual(x.Target, y.Target)
                       && ValueEquality.AreStringsEqual(x.Organizer, y.Organizer)
                       && ValueEquality.AreStringsEqual(x.CourseUnits, y.CourseUnits)
                       && ValueEquality.AreStringsEqual(x.Location, y.Location)
                       && x.Version == y.Version
                       && ValueEquality.AreNullableGuidsEqual(x.ExternalItemCategoryId, y.ExternalItemCategoryId);
            }

            /// <summary>
            /// Hashes the same nine values that Equals compares, so the two stay consistent.
            /// </summary>
            public int GetHashCode(ExternalItem obj) {
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    obj.StartDate,
                    obj.EndDate,
                    HashUtilities.HashString(obj.Target),
                    HashUtilities.HashString(obj.Organizer),
                    HashUtilities.HashString(obj.CourseUnits),
                    HashUtilities.HashString(obj.Location),
                    obj.Version,
                    obj.ExternalItemCategoryId.GetHashCode());
            }
        }
    }
}
