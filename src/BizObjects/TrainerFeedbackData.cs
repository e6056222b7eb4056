/*
 * Plain data holder for one trainer's feedback status: identity and contact details, how many
 * feedbacks exist and how many are completed, and whether any were completed since the last
 * notification.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    [ComVisible(true)]
    public class TrainerFeedbackData
    {
        public Guid Id { get; set; }
        public int? VeldabexUserId { get; set; }
        public int? LanguageId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        public int TotalFeedbacks { get; set; }
        public int FeedbacksCompleted { get; set; }

        public bool AnyCompletedSinceLastNotification { get; set; }
    }
}
