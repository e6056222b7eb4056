/*
 * Decides whether two MailMessage objects count as the same mail for duplicate detection. Subject
 * and body are compared as strings. The sender and the To, CC and Bcc collections are compared
 * through MailAddressComparer, so addresses match by address and display name. Other message
 * members, such as attachments and headers, take no part in either method.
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
    public static class MailMessageComparer
    {
        /// <summary>
        /// Shared instance; every member it compares is read from the MailMessage at call time.
        /// </summary>
        public static IEqualityComparer<MailMessage> DuplicateQueueMailComparer
        {
            get { return _duplicateQueueMailComparerInstance; }
        }

        private static readonly IEqualityComparer<MailMessage> _duplicateQueueMailComparerInstance = new MailMessageDuplicateQueueMailComparer();

        private sealed class MailMessageDuplicateQueueMailComparer : IEqualityComparer<MailMessage>
        {
            public bool Equals(MailMessage x, MailMessage y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // From may be null. MailAddressComparer.Equals treats two nulls as equal and a
                // single null as unequal. The recipient collections are compared by
                // AreEnumerablesEqual, with each address checked through the same address
                // comparer.
                return ValueEquality.AreStringsEqual(x.Subject, y.Subject) && ValueEquality.AreStringsEqual(x.Body, y.Body) && MailAddressComparer.Comparer.Equals(x.From, y.From) && ValueEquality.AreEnumerablesEqual(x.To, y.To, MailAddressComparer.Comparer) && ValueEquality.AreEnumerablesEqual(x.CC, y.CC, MailAddressComparer.Comparer) && ValueEquality.AreEnumerablesEqual(x.Bcc, y.Bcc, MailAddressComparer.Comparer);
            }

            public int GetHashCode(MailMessage mail)
            {
                // From is checked for null here because MailAddressComparer.GetHashCode reads
                // members of its argument directly. Each recipient collection is hashed element by
                // element with the address comparer's GetHashCode, so it matches how Equals
                // compares them.
                return HashUtilities.CombineHashCodes(HashUtilities.HashString(mail.Subject), HashUtilities.HashString(mail.Body), mail.From == null ? 0 : MailAddressComparer.Comparer.GetHashCode(mail.From), HashUtilities.HashEnumerableValues(mail.To, MailAddressComparer.Comparer.GetHashCode), HashUtilities.HashEnumerableValues(mail.CC, MailAddressComparer.Comparer.GetHashCode), HashUtilities.HashEnumerableValues(mail.Bcc, MailAddressComparer.Comparer.GetHashCode));
            }
        }
    }
}
