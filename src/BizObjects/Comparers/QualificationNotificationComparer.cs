/*
 * Compares qualification notification models on eight fields: id, qualification, mail template,
 * notification type, recurring date, week count, and the last-modified user and date. It exposes
 * one shared comparer instance.
 */
using System.Collections.Generic;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    public static class QualificationNotificationComparer
    {
        public static IEqualityComparer<QualificationNotificationModel> ViewComparer
        {
            get
            {
                return ViewModelComparerInstance;
            }
        }


        private static readonly IEqualityComparer<QualificationNotificationModel> ViewModelComparerInstance = new QualificationNotificationModelViewComparer();



        private sealed class QualificationNotificationModelViewComparer : IEqualityComparer<QualificationNotificationModel>
        {
            public bool Equals(QualificationNotificationModel x, QualificationNotificationModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                return  x.Id == y.Id &&
						x.QualificationId == y.QualificationId &&
						x.MailTemplateId == y.MailTemplateId &&
						x.NotificationType == y.NotificationType &&
						x.NotificationReccuringDate == y.NotificationReccuringDate &&
						x.NotificationWeeks == y.NotificationWeeks &&
						x.LastModifiedByUserId == y.LastModifiedByUserId &&
						x.LastModifiedDate == y.LastModifiedDate;
            }

            public int GetHashCode(QualificationNotificationModel obj)
            {
				// Hashes the same eight fields. It starts from a fixed seed, then for each field
				// multiplies the running value by a fixed constant and adds that field's hash. The
				// unchecked covers only the first product, a constant expression that could not
				// compile if it overflowed int. The later multiplications involve runtime values
				// and follow the build's overflow-checking setting.
				return (((((((unchecked(-553087937 * -1521134295) + obj.Id.GetHashCode()) * -1521134295 + obj.QualificationId.GetHashCode()) * -1521134295
					+ obj.MailTemplateId.GetHashCode()) * -1521134295 + obj.NotificationType.GetHashCode()) * -1521134295
					+ obj.NotificationReccuringDate.GetHashCode()) * -1521134295 + obj.NotificationWeeks.GetHashCode()) * -1521134295
					+ obj.LastModifiedByUserId.GetHashCode()) * -1521134295 + obj.LastModifiedDate.GetHashCode();
            }
        }
    }
}
