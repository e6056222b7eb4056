/*
 * Exposes one shared equality comparer for message view models, used to decide whether two
 * messages carry the same content. Equals first settles identity, nulls and exact runtime type. It
 * then compares the id, the type fields, the three localized-text ids with their dictionaries, the
 * validity window, the assigned target groups and the image file id, handing collections to
 * ValueEquality. GetHashCode feeds the same members to HashUtilities.CombineHashCodes, so hashed
 * collections group messages the way Equals does.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    [ComVisible(true)]
    public static class MessageComparer
    {
        public static IEqualityComparer<MessageModel> ViewComparer { get { return ViewModelComparerInstance; } }



        private sealed class MessageModelViewComparer : IEqualityComparer<MessageModel>
        {
            public bool Equals(MessageModel x, MessageModel y)
            {
                bool isEqual;

                // Same reference, including both null, counts as equal; this test must run first,
                // because the null branches below would otherwise report two nulls as unequal.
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
                    // Runtime types must match exactly, so an instance of a subclass is not equal
                    // to a base instance even when every shared member matches.
                    isEqual = false;
                }
                else
                {
                    // The members are joined with &&, so evaluation stops at the first mismatch.
                    // For example, a differing Id skips every dictionary and list comparison that
                    // follows.
                    isEqual = ValueEquality.AreNullableGuidsEqual(x.Id, y.Id) &&
                              x.MessageType == y.MessageType &&
                              x.DependencyType == y.DependencyType &&
                              x.LocalizedTitleId == y.LocalizedTitleId &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedTitles, y.LocalizedTitles) &&
                              x.LocalizedHeadlineId == y.LocalizedHeadlineId &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedHeadlines, y.LocalizedHeadlines) &&
                              x.LocalizedBodyId == y.LocalizedBodyId &&
                              ValueEquality.AreDictionariesEqual(x.LocalizedBodies, y.LocalizedBodies) &&
                              x.ValidFrom == y.ValidFrom &&
                              x.ValidTo == y.ValidTo &&
                              ValueEquality.AreListsEqual(x.AssignedTargetGroups, y.AssignedTargetGroups, false) &&
                              x.ImageFileId == y.ImageFileId;
                }

                return isEqual;
            }

            public int GetHashCode(MessageModel obj)
            {
                // This hashes the same thirteen members that Equals compares. Add any member that
                // Equals gains here too, so that equal messages keep equal hashes.
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    obj.MessageType.GetHashCode(),
                    obj.DependencyType.GetHashCode(),
                    obj.LocalizedTitleId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedTitles),
                    obj.LocalizedHeadlineId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedHeadlines),
                    obj.LocalizedBodyId.GetHashCode(),
                    HashUtilities.HashDictionaryValues(obj.LocalizedBodies),
                    obj.ValidFrom.GetHashCode(),
                    obj.ValidTo.GetHashCode(),
                    HashUtilities.HashEnumerableValues(obj.AssignedTargetGroups),
                    obj.ImageFileId.GetHashCode()
                );
            }
        }



        /// <summary>
        /// The static initializer runs before ViewComparer is first read, so its place after the
        /// property does not matter; the one stateless instance is shared by all callers.
        /// </summary>
        private static readonly IEqualityComparer<MessageModel> ViewModelComparerInstance = new MessageModelViewComparer();
    }
}
