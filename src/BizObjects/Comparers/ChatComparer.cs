/*
 * Provides a shared comparer for chat models. It lets ObjectComparer.ViewComparer judge the common
 * object fields, then adds the chat's own Id, its Teams chat id and its assigned target groups.
 * Hashing follows the same split: the base comparer's hash is combined with hashes of the
 * chat-specific values.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public static class ChatComparer {
        private static readonly IEqualityComparer<ChatModel> ViewModelComparerInstance = new ChatViewComparer();

        public static IEqualityComparer<ChatModel> ViewComparer {
            get { return ViewModelComparerInstance; }
        }

        private sealed class ChatViewComparer : IEqualityComparer<ChatModel> {
            public bool Equals(ChatModel x, ChatModel y) {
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

                // Id is checked here on its own, ahead of the delegated base comparison; a missing
                // Id on one side and a set Id on the other makes the chats unequal.
                return ValueEquality.AreNullableGuidsEqual(x.Id, y.Id)
                    && ObjectComparer.ViewComparer.Equals(x, y)
                    && ValueEquality.AreStringsEqual(x.TeamsChatId, y.TeamsChatId)
                    && ValueEquality.AreEnumerablesEqual(x.AssignedTargetGroups, y.AssignedTargetGroups);
            }

            /// <summary>
            /// Id is not hashed separately here; objects that are equal under Equals still agree on
            /// every hashed part, so the hash stays consistent.
            /// </summary>
            public int GetHashCode(ChatModel obj) {
                return HashUtilities.CombineHashCodes(
                    ObjectComparer.ViewComparer.GetHashCode(obj),
                    HashUtilities.HashString(obj.TeamsChatId),
                    HashUtilities.HashEnumerableValues(obj.AssignedTargetGroups));
            }
        }
    }
}
