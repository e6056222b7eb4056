/*
 * Decides whether two Contact records hold the same data. Two contacts are equal when their photo
 * file id, name, description, email and telephone number all match, and no other member is
 * compared. The comparer instance is created once with the class and is shared through the static
 * DataComparer property. Equals and GetHashCode read the same five values.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static Veldabex.BizObjects.BOContacts;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class ContactComparer
    {
        /// <summary>
        /// Returns the single shared instance, so every caller compares contacts with the same
        /// rules and no new comparer is allocated per call.
        /// </summary>
        public static IEqualityComparer<Contact> DataComparer
        {
            get { return _dataComparerInstance; }
        }

        private static readonly IEqualityComparer<Contact> _dataComparerInstance = new ContactDataComparer();

        private sealed class ContactDataComparer : IEqualityComparer<Contact>
        {
            public bool Equals(Contact x, Contact y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                // Objects of different runtime types are never equal, even if all five compared
                // values match.
                if (x.GetType() != y.GetType())
                    return false;
                // The && chain stops at the first mismatch. For example, two contacts with
                // different names return false without comparing description, email or telephone.
                return ValueEquality.AreNullableGuidsEqual(x.Foto_file_id, y.Foto_file_id) && ValueEquality.AreStringsEqual(x.Name, y.Name) && ValueEquality.AreStringsEqual(x.Description, y.Description) && ValueEquality.AreStringsEqual(x.Email, y.Email) && ValueEquality.AreStringsEqual(x.TelephoneNumber, y.TelephoneNumber);
            }

            public int GetHashCode(Contact obj)
            {
                // Hashes the same five values that Equals compares, so the two methods stay in
                // step when a Contact is used as a dictionary or set key.
                return HashUtilities.CombineHashCodes(obj.Foto_file_id.GetHashCode(), HashUtilities.HashString(obj.Name), HashUtilities.HashString(obj.Description), HashUtilities.HashString(obj.Email), HashUtilities.HashString(obj.TelephoneNumber));
            }
        }
    }
}
