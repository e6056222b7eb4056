/*
 * Offers two shared comparers for Microsoft Graph conversation members: one matches members by the
 * Guid parsed from UserId, the other by Email ignoring case. Both refuse to match a member whose
 * key is missing or unusable, unless both arguments are the same reference. Each hash is built
 * from the same key its Equals uses, and a null member or empty key hashes to 0.
 */
using System;
using System.Collections.Generic;
using Microsoft.Graph;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public static class ChatMemberComparer {
        private static readonly IEqualityComparer<AadUserConversationMember> ChatMemberUserIdComparerInstance =
            new ChatMemberUserIdComparer();

        private static readonly IEqualityComparer<AadUserConversationMember> ChatMemberEmailComparerInstance =
            new ChatMemberEmailComparer();

        public static IEqualityComparer<AadUserConversationMember> UserIdComparer {
            get { return ChatMemberUserIdComparerInstance; }
        }

        public static IEqualityComparer<AadUserConversationMember> EmailComparer {
            get { return ChatMemberEmailComparerInstance; }
        }

        private class ChatMemberUserIdComparer : IEqualityComparer<AadUserConversationMember> {
            public bool Equals(AadUserConversationMember x, AadUserConversationMember y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (ReferenceEquals(x, null)) {
                    return false;
                }
                if (ReferenceEquals(y, null)) {
                    return false;
                }
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                // UserId strings are turned into Guids before comparing, so two spellings that
                // parse to the same Guid still match.
                var guidX = CommonHelper.GetGuidNullable(x.UserId);
                // When x's UserId yields no Guid, the members are unequal even if their UserId
                // strings are identical; this stops two members without ids from being merged.
                if (!guidX.HasValue) {
                    return false;
                }
                // y is not checked on its own; if it yields no Guid while x does, Nullable
                // equality returns false.
                var guidY = CommonHelper.GetGuidNullable(y.UserId);
                return guidX.Equals(guidY);
            }

            public int GetHashCode(AadUserConversationMember obj) {
                // Hashes the parsed Guid, in line with Equals, so ids that differ only in spelling
                // but parse to one Guid land in the same bucket.
                return ReferenceEquals(obj, null) || string.IsNullOrEmpty(obj.UserId) ? 0 : CommonHelper.GetGuidNullable(obj.UserId).GetHashCode();
            }
        }

        private class ChatMemberEmailComparer : IEqualityComparer<AadUserConversationMember> {
            public bool Equals(AadUserConversationMember x, AadUserConversationMember y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (ReferenceEquals(x, null)) {
                    return false;
                }
                if (ReferenceEquals(y, null)) {
                    return false;
                }
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                return !string.IsNullOrEmpty(x.Email) && string.Equals(x.Email, y.Email, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(AadUserConversationMember obj) {
                // Uses the same OrdinalIgnoreCase rule as Equals, so emails that differ only in
                // case get the same hash.
                return ReferenceEquals(obj, null) || string.IsNullOrEmpty(obj.Email) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Email);
            }
        }
    }
}
