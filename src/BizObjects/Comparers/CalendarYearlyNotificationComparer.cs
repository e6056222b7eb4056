/*
 * Decides when two calendar-yearly certification notifications count as the same for their manager
 * reminder settings, and exposes one shared comparer through a static property. Equality compares
 * seven values: the item id and title, the expiration actions, and the first and second manager
 * reminder recipients and template keys. The hash combines the same seven values, so equal objects
 * always produce equal hashes, as hash-based sets and dictionaries require.
 */
using System.Collections.Generic;
using WELRODOR.Utils;
using Veldabex.BizObjects.CalendarYearlyCertification;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Comparers
{
    public static class CalendarYearlyNotificationComparer
    {
        public static IEqualityComparer<CalendarYearlyCertificationNotification> ManagerNotificationComparer
        {
            get
            {
                return ManagerNotificationComparerInstance;
            }
        }


        /// <summary>
        /// Created once when the class is first used; the comparer holds no fields, so every caller
        /// can share this one instance.
        /// </summary>
        private static readonly IEqualityComparer<CalendarYearlyCertificationNotification> ManagerNotificationComparerInstance = new CalendarYearlyManagerNotificationComparer();




        private sealed class CalendarYearlyManagerNotificationComparer : IEqualityComparer<CalendarYearlyCertificationNotification>
        {
            public bool Equals(CalendarYearlyCertificationNotification x, CalendarYearlyCertificationNotification y)
            {
                // The same reference, including two nulls, is equal; a null paired with a non-null
                // is not.
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // Objects of different runtime types never match, even when every compared field
                // agrees.
                if (x.GetType() != y.GetType()) return false;

                return x.ItemId == y.ItemId &&
                    x.ItemTitle == y.ItemTitle &&
                    x. ExpirationActions == y. ExpirationActions &&
                    x.ManagerFirstReminderNotificationRecipients == y.ManagerFirstReminderNotificationRecipients &&
                    x.ManagerFirstReminderVariantTemplateCodekey == y.ManagerFirstReminderVariantTemplateCodekey &&
                    x.ManagerSecondReminderNotificationRecipients == y.ManagerSecondReminderNotificationRecipients &&
                    x.ManagerSecondReminderVariantTemplateCodekey == y.ManagerSecondReminderVariantTemplateCodekey;
            }

            public int GetHashCode(CalendarYearlyCertificationNotification obj)
            {
                // If a field is added to Equals, add it here too, or equal notifications could
                // land in different buckets.
                return HashUtilities.CombineHashCodes(
                    obj.ItemId,
                    obj.ItemTitle,
                    obj.ExpirationActions,
                    obj.ManagerFirstReminderNotificationRecipients,
                    obj.ManagerFirstReminderVariantTemplateCodekey,
                    obj.ManagerSecondReminderNotificationRecipients,
                    obj.ManagerSecondReminderVariantTemplateCodekey
                    );
            }
        }
    }
}
