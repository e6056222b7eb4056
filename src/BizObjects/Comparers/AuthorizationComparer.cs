/*
 * Exposes a single shared comparer that matches authorization objects by their global flag, owner,
 * new owner and per-organisation-unit permissions. The permission dictionaries are compared by
 * content through ValueEquality, so two separately built maps with the same entries count as
 * equal.
 */
using System.Collections.Generic;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public class AuthorizationComparer {
        private static readonly IEqualityComparer<Authorization.Authorization>
            AuthorizationViewComparerInstance = new AuthorizationViewComparer();

        public static IEqualityComparer<Authorization.Authorization> ViewComparer {
            get { return AuthorizationViewComparerInstance; }
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can create its own instance
        /// besides the shared one.
        /// </summary>
        internal class AuthorizationViewComparer : IEqualityComparer<Authorization.Authorization> {
            public bool Equals(Authorization.Authorization x, Authorization.Authorization y) {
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

                // The cheap scalar checks come first, so the dictionary walk only runs when Global
                // and OwnerId already agree.
                return x.Global == y.Global
                       && x.OwnerId == y.OwnerId
                       && ValueEquality.AreDictionariesEqual(x.OrganisationUnitsPermissions,
                           y.OrganisationUnitsPermissions)
                       && x.NewOwnerId == y.NewOwnerId;
            }

            /// <summary>
            /// The hash takes the same four parts that Equals compares, with the dictionary reduced
            /// to a single value by HashDictionaryValues.
            /// </summary>
            public int GetHashCode(Authorization.Authorization obj) {
                return HashUtilities.CombineHashCodes(
                    obj.Global.GetHashCode(),
                    obj.OwnerId,
                    HashUtilities.HashDictionaryValues(obj.OrganisationUnitsPermissions),
                    obj.NewOwnerId);
            }
        }
    }
}
