/*
 * Treats two organisation units as equal when their CodeKey strings are equal under
 * ValueEquality.AreStringsEqual, ignoring every other member. It hashes only that key through
 * HashUtilities.HashString, so the hash agrees with equality.
 */
using static Veldabex.BizObjects.BOOrganisationUnits;
using System.Collections.Generic;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    public static class OrganisationUnitComparer
    {
        public static IEqualityComparer<OrganisationUnit> CodeKeyComparer
        {
            get
            {
                return CodeKeyComparerInstance;
            }
        }


        private static readonly IEqualityComparer<OrganisationUnit> CodeKeyComparerInstance = new OrganisationUnitCodeKeyComparer();




        private sealed class OrganisationUnitCodeKeyComparer : IEqualityComparer<OrganisationUnit>
        {
            public bool Equals(OrganisationUnit x, OrganisationUnit y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // A subclass instance never equals a base instance, even with the same CodeKey.
                if (x.GetType() != y.GetType()) return false;

                return ValueEquality.AreStringsEqual(x.CodeKey, y.CodeKey);
            }

            public int GetHashCode(OrganisationUnit obj)
            {
                return HashUtilities.HashString(obj.CodeKey);
            }
        }
    }
}
