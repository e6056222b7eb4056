/*
 * Treats two mail recipients as the same person when they share a non-zero user id or an e-mail
 * address that matches ignoring case. Because a match can come from either value, GetHashCode
 * returns a constant. A single instance, created with the class, is exposed through
 * UserIdOrEmailComparer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class MailRecipientComparer
    {
        /// <summary>
        /// Shared instance, for example for removing repeated recipients from a list.
        /// </summary>
        public static IEqualityComparer<MailRecipient> UserIdOrEmailComparer
        {
            get { return _userIdOrEmailComparerInstance; }
        }

        private static readonly IEqualityComparer<MailRecipient> _userIdOrEmailComparerInstance = new MailRecipientUserIdOrEmailComparer();

        private sealed class MailRecipientUserIdOrEmailComparer : IEqualityComparer<MailRecipient>
        {
            public bool Equals(MailRecipient x, MailRecipient y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;

                // A user id of 0 is never used to match. For example, ids 7 and 7 are equal
                // whatever the e-mails are. Ids 0 and 0 fall through to the e-mail check, where
                // addresses that differ only in letter case are equal.
                return (x.UserId == y.UserId && x.UserId != 0) || ValueEquality.AreStringsEqual(x.Email, y.Email, StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// Every recipient gets the same hash, so sets and dictionaries check each new
            /// recipient against every stored one through Equals.
            /// </summary>
            public int GetHashCode(MailRecipient obj)
            {
                // Equals matches by user id or by e-mail address: only a hash that is the same for all keeps that
                return 0;
            }
        }
    }
}
