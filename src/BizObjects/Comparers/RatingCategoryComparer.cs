/*
 * Exposes one shared equality comparer for rating category view models. Equals resolves identity,
 * nulls and exact runtime type, then compares the id, sort order and comment flag. It next
 * compares three localized-text ids, each paired with its dictionary, and the item types list,
 * handing ids and collections to ValueEquality helpers. GetHashCode combines the same ten members,
 * so hashing agrees with Equals.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    [ComVisible(true)]
    public static class RatingCategoryComparer
    {
        public static IEqualityComparer<RatingCategoryModel> ViewComparer { get { return ViewModelComparerInstance; } }



        private sealed class RatingCategoryViewComparer : IEqualityComparer<RatingCategoryModel>
        {
            public bool Equals(RatingCategoryModel x, RatingCategoryModel y)
            {
                bool isEqual;

                // Same instance, or both null, is equal; this must precede the null branches.
                if (ReferenceEquals(x, y))
                {
                    isEqual = true;
                }
                else if (x == null)
                {
                    isEqual = false;
                }
                else if (y == null)
                {
                    isEqual = false;
                }
                else if (x.GetType() != y.GetType())
                {
                    // An exact runtime type match is required, so subclass instances compare
                    // unequal to base instances.
                    isEqual = false;
                }
                else
                {
                    // The ids go through AreNullableGuidsEqual, and each id is checked right
                    // before its dictionary. ItemTypes comes last, so the list comparison runs
                    // only when every other member already matches.
                    isEqual = ValueEquality.AreNullableGuidsEqual(x.Id, y.Id) &&
                              x.SortOrder == y.SortOrder &&
                              x.IsCommentPossible == y.IsCommentPossible &&
                              ValueEquality.AreNullableGuidsEqual(x.LocalizedTitleId, y.LocalizedTitleId) &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedTitles, y.LocalizedTitles) &&
                              ValueEquality.AreNullableGuidsEqual(x.LocalizedTitleForLearnersId, y.LocalizedTitleForLearnersId) &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedTitlesForLearners, y.LocalizedTitlesForLearners) &&
                              ValueEquality.AreNullableGuidsEqual(x.LocalizedDescriptionId, y.LocalizedDescriptionId) &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedDescriptions, y.LocalizedDescriptions) &&
                              ValueEquality.AreListsEqual(x.ItemTypes, y.ItemTypes, false);
                }

                return isEqual;
            }

            public int GetHashCode(RatingCategoryModel obj)
            {
                // SortOrder enters the combination as is, and the remaining members are hashed
                // individually. Keep this list in step with Equals so that equal categories hash
                // alike.
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    obj.SortOrder,
                    obj.IsCommentPossible.GetHashCode(),
                    obj.LocalizedTitleId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedTitles),
                    obj.LocalizedTitleForLearnersId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedTitlesForLearners),
                    obj.LocalizedDescriptionId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedDescriptions),
                    HashUtilities.HashEnumerableValues(obj.ItemTypes)
                );
            }
        }



        /// <summary>
        /// Created once by the static initializer before ViewComparer is first read; shared by all
        /// callers.
        /// </summary>
        private static readonly IEqualityComparer<RatingCategoryModel> ViewModelComparerInstance = new RatingCategoryViewComparer();
    }
}
