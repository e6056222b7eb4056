/*
 * Exposes one shared equality comparer for topic area view models. Equals resolves identity, nulls
 * and exact runtime type. It then compares the id, sort order and image id, three localized-text
 * ids with their dictionaries, contact id and contact information, tag, link flag, and two
 * assignment lists. ValueEquality helpers handle the ids, strings, objects and collections.
 * GetHashCode combines the same fifteen members, so hashing agrees with Equals.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    [ComVisible(true)]
    public static class TopicAreaComparer
    {
        public static IEqualityComparer<TopicAreaModel> ViewComparer { get { return ViewModelComparerInstance; } }

        private sealed class TopicAreaViewComparer : IEqualityComparer<TopicAreaModel>
        {
            private IEqualityComparer<BOContacts.Contact> ContactDataComparer = ContactComparer.DataComparer;



            public bool Equals(TopicAreaModel x, TopicAreaModel y)
            {
                bool isEqual;

                // Same instance, or both null, counts as equal; this test must precede the null
                // checks.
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
                    // Runtime types must match exactly, so a derived model is never equal to a
                    // base model.
                    isEqual = false;
                }
                else
                {
                    // The nullable GUID ids all go through AreNullableGuidsEqual.
                    // ContactInformation is compared through AreObjectsEqual, and the two
                    // assignment lists through AreListsEqual. The && chain stops at the first
                    // mismatch, so later list comparisons run only when the earlier members agree.
                    isEqual = ValueEquality.AreNullableGuidsEqual(x.Id, y.Id) &&
                              x.SortOrder == y.SortOrder &&
                              ValueEquality.AreNullableGuidsEqual(x.ImageFileId, y.ImageFileId) &&
                              ValueEquality.AreNullableGuidsEqual(x.LocalizedTitleId, y.LocalizedTitleId) &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedTitles, y.LocalizedTitles) &&
                              ValueEquality.AreNullableGuidsEqual(x.LocalizedTitleForLearnersId, y.LocalizedTitleForLearnersId) &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedTitlesForLearners, y.LocalizedTitlesForLearners) &&
                              ValueEquality.AreNullableGuidsEqual(x.LocalizedDescriptionId, y.LocalizedDescriptionId) &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedDescriptions, y.LocalizedDescriptions) &&
                              ValueEquality.AreNullableGuidsEqual(x.ContactId, y.ContactId) &&
                              ValueEquality.AreObjectsEqual(x.ContactInformation, y.ContactInformation) &&
                              ValueEquality.AreStringsEqual(x.Tag, y.Tag) &&
                              x.IsLinkGenerated == y.IsLinkGenerated &&
                              ValueEquality.AreListsEqual(x.ItemsAssigned, y.ItemsAssigned, false) &&
                              ValueEquality.AreListsEqual(x.CurriculumEduOffersAssigned, y.CurriculumEduOffersAssigned, false);
                }

                return isEqual;
            }

            public int GetHashCode(TopicAreaModel obj)
            {
                // SortOrder is passed in as is. The tag and the collections are reduced to single
                // values by HashUtilities, and the other members call GetHashCode directly. Keep
                // this list in step with Equals.
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    obj.SortOrder,
                    obj.ImageFileId.GetHashCode(),
                    obj.LocalizedTitleId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedTitles),
                    obj.LocalizedTitleForLearnersId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedTitlesForLearners),
                    obj.LocalizedDescriptionId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedDescriptions),
                    obj.ContactId.GetHashCode(),
                    obj.ContactInformation.GetHashCode(),
                    HashUtilities.HashString(obj.Tag),
                    obj.IsLinkGenerated.GetHashCode(),
                    HashUtilities.HashEnumerableValues(obj.ItemsAssigned),
                    HashUtilities.HashEnumerableValues(obj.CurriculumEduOffersAssigned)
                );
            }
        }



        /// <summary>
        /// Created once by the static initializer before ViewComparer is first read; the one
        /// instance is shared by all callers.
        /// </summary>
        private static readonly IEqualityComparer<TopicAreaModel> ViewModelComparerInstance = new TopicAreaViewComparer();
    }
}
