/*
 * Holds one notification rule of a qualification: which mail template to send and when, by period
 * type, date, recurring date or number of weeks, plus who last changed it. Display names come from
 * the template code key. Variant templates show the key itself, and others look up the template
 * name for the user's mandator and language.
 */
using System;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System.Runtime.InteropServices;

    [Serializable]
    [ComVisible(true)]
    public class QualificationNotificationModel
    {
        private bool isVariantTemplate;

        public Guid Id { get; set; }
        public Guid QualificationId { get; set; }
        public Guid MailTemplateId { get; set; }
        public string MailTemplateCodeKey { get; set; }
        public QualificationNotificationPeriodType NotificationType { get; set; }
        public DateTime? NotificationDate { get; set; }
        public DateTime? NotificationReccuringDate { get; set; }
        public int? NotificationWeeks { get; set; }
        public int LastModifiedByUserId { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// The attribute keeps this flag out of view equality. It only switches how the template
        /// name is shown.
        /// </summary>
        [NotViewEquatableAttribute]
        public bool IsVariantTemplate
        {
            get { return isVariantTemplate; }
            set { isVariantTemplate = value; }
        }

        public string GetMailTemplateDisplayName(AppUser appUser)
        {
            if (IsVariantTemplate)
            {
                return MailTemplateCodeKey;
            }
            return GetMailTemplateNameByCodeKey(appUser);
        }

        public string GetMailTemplateNameForActionLog(AppUser currentUser)
        {
            if (IsVariantTemplate)
            {
                return $"{MailTemplateCodeKey}";
            }

            // Non-variant templates are logged as the key followed by the looked-up name in
            // parentheses. Example: key K with name N gives "K (N)".
            return $"{MailTemplateCodeKey} ({GetMailTemplateNameByCodeKey(currentUser)})";
        }

        private string GetMailTemplateNameByCodeKey(AppUser appUser)
        {
            return BOMailTemplates.GetTemplateNameForCodekey(appUser.Mandator, appUser.LanguageId, MailTemplateCodeKey);
        }
    }
}
