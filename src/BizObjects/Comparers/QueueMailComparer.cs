/*
 * Detects queued mails that duplicate each other. Two entries match when their code key, language,
 * recipient, mandator, context, attachments, send date, alternate view, activation flag and
 * message all agree. The message part goes to MailMessageComparer.DuplicateQueueMailComparer for
 * both equality and hashing, so this comparer can drive hash-based grouping of queue entries.
 */
using System.Collections.Generic;
using WELRODOR.Utils;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Comparers
{
    public static class QueueMailComparer
    {
        public static IEqualityComparer<QueueMail> DuplicateComparer
        {
            get
            {
                return DuplicateComparerInstance;
            }
        }
        
        /// <summary>
        /// Built once and stateless, so the property always hands out the same comparer.
        /// </summary>
        private static readonly IEqualityComparer<QueueMail> DuplicateComparerInstance = new QueueMailDuplicateComparer();




        private sealed class QueueMailDuplicateComparer : IEqualityComparer<QueueMail>
        {
            public bool Equals(QueueMail x, QueueMail y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                // AttachmentIds are compared with a false flag passed to AreListsEqual. ContextId
                // and DateToSend go through the nullable-aware helpers, and the message is
                // compared last.
                return
                    ValueEquality.AreStringsEqual(x.CodeKey, y.CodeKey) &&
                    x.LanguageId.Equals(y.LanguageId) &&
                    x.RecipientUserId.Equals(y.RecipientUserId) &&
                    x.MandatorId.Equals(y.MandatorId) &&
                    ValueEquality.AreNullableGuidsEqual(x.ContextId, y.ContextId) &&
                    ValueEquality.AreListsEqual(x.AttachmentIds, y.AttachmentIds, false) &&
                    ValueEquality.AreNullableDateTimeOffsetsEqual(x.DateToSend, y.DateToSend) &&
                    ValueEquality.AreStringsEqual(x.AlternateViewMIME, y.AlternateViewMIME) &&
                    ValueEquality.AreStringsEqual(x.AlternateViewContents, y.AlternateViewContents) &&
                    x.IsActivated == y.IsActivated &&
                    MailMessageComparer.DuplicateQueueMailComparer.Equals(x.Message, y.Message);
            }

            public int GetHashCode(QueueMail mail)
            {
                // A null Message contributes 0 instead of being passed to the message comparer. A
                // nullable ContextId or DateToSend with no value hashes to 0.
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(mail.CodeKey),
                    mail.LanguageId.GetHashCode(),
                    mail.RecipientUserId.GetHashCode(),
					mail.MandatorId.GetHashCode(),
                    mail.ContextId.GetHashCode(),
                    HashUtilities.HashEnumerableValues(mail.AttachmentIds),
                    mail.DateToSend.GetHashCode(),
                    HashUtilities.HashString(mail.AlternateViewMIME),
                    HashUtilities.HashString(mail.AlternateViewContents),
                    mail.Message == null ? 0 : MailMessageComparer.DuplicateQueueMailComparer.GetHashCode(mail.Message),
                    mail.IsActivated.GetHashCode());
            }
        }
    }
}
