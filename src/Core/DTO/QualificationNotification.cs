/*
 * Data holder for one qualification notification, linking a qualification to a mail template, with
 * an optional date, recurring date or week count and last-modified audit data.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class QualificationNotification
    {
        public Guid Id { get; set; }
        public Guid QualificationId { get; set; }
        public Guid MailTemplateId { get; set; }
        public string MailTemplateCodeKey { get; set; }
        public int NotificationType { get; set; }
        public DateTime? NotificationDate { get; set; }
        public DateTime? NotificationReccuringDate { get; set; }
        public int? NotificationWeeks { get; set; }
        public int LastModifiedByUserId { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// A plain backing field. The IsVariantTemplate property reads and writes it without any
        /// check, so it behaves like an auto-property.
        /// </summary>
        private bool isVariantTemplate;
        public bool IsVariantTemplate
        {
            get { return isVariantTemplate; }
            set { isVariantTemplate = value; }
        }
    }
}
