/*
 * Compares System.Net.Mail.MailAddress objects by both their address and their display name. A
 * single instance, created with the class, is exposed through Comparer. MailMessageComparer uses
 * it for senders and recipient lists.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class MailAddressComparer
    {
        /// <summary>
        /// Shared instance used wherever mail addresses must be compared by value rather than by
        /// reference.
        /// </summary>
        public static IEqualityComparer<MailAddress> Comparer
        {
            get { return _comparerInstance; }
        }

        private static readonly IEqualityComparer<MailAddress> _comparerInstance = new MailAddressAddressDisplayNameComparer();

        private sealed class MailAddressAddressDisplayNameComparer : IEqualityComparer<MailAddress>
        {
            public bool Equals(MailAddress x, MailAddress y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // Both parts must match. Two objects with the same address but different display
                // names are not equal.
                return ValueEquality.AreStringsEqual(x.Address, y.Address) && ValueEquality.AreStringsEqual(x.DisplayName, y.DisplayName);
            }

            public int GetHashCode(MailAddress mail)
            {
                // Combines the address and display-name hashes, the same two values Equals checks.
                // It reads mail.Address directly, so callers must check for null first, as
                // MailMessageComparer does for From.
                return HashUtilities.CombineHashCodes(HashUtilities.HashString(mail.Address), HashUtilities.HashString(mail.DisplayName));
            }
        }
    }
}
