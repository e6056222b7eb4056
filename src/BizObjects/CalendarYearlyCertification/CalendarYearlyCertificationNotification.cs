using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.CalendarYearlyCertification
{
    /// <summary>
    /// A notification of managers about an item with calendar yearly certification: the item, what happens when it expires,
    /// and the recipients and mail variants of the first and second manager reminder.
    /// </summary>
    [ComVisible(true)]
    public class CalendarYearlyCertificationNotification
    {
        public Guid ItemId { get; set; }

        public string ItemTitle { get; set; }

        public int ExpirationActions { get; set; }

        public ManagerReCertNotificationRecipient? ManagerFirstReminderNotificationRecipients { get; set; }

        public string ManagerFirstReminderVariantTemplateCodekey { get; set; }

        public ManagerReCertNotificationRecipient? ManagerSecondReminderNotificationRecipients { get; set; }

        public string ManagerSecondReminderVariantTemplateCodekey { get; set; }
    }
}
