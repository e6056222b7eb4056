/*
 * Exposes one shared equality comparer for theme structures. Two structures are equal when they
 * pass the identity, null and exact-type checks and their Rows dictionaries compare equal through
 * ValueEquality.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    [ComVisible(true)]
    public static class ThemeStructureComparer
    {
        public static IEqualityComparer<ThemeStructure> DataComparer { get { return DataComparerInstance; } }



        private sealed class ThemeStructureDataComparer : IEqualityComparer<ThemeStructure>
        {
            public bool Equals(ThemeStructure x, ThemeStructure y)
            {
                bool isEqual;

                // Same reference, or both null, is equal; this comes before the null branches.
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
                    isEqual = false;
                }
                else
                {
                    // Rows is the only member considered, so other state on the structure does not
                    // affect equality.
                    isEqual = ValueEquality.AreDictionariesEqual(x.Rows, y.Rows);
                }

                return isEqual;
            }

            public int GetHashCode(ThemeStructure obj)
            {
                // The single Rows hash is still passed through CombineHashCodes.
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashEnumerableValues(obj.Rows)
                );
            }
        }
        


        /// <summary>
        /// Created once by the static initializer and shared by all callers.
        /// </summary>
        private static readonly IEqualityComparer<ThemeStructure> DataComparerInstance = new ThemeStructureDataComparer();
    }
}
