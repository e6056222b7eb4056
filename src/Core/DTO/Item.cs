/*
 * Mutable data holder for a learning item, combining its content settings, reminder and
 * notification templates, certification schedule, catalog options and create, modify and delete
 * audit fields. The only logic is the constructor, which seeds a few defaults before callers fill
 * in the rest.
 */
using System;


namespace Veldabex.Core.DTO
{
	public class Item
	{
		public Guid Id { get; set; }
		public Guid MandatorId { get; set; }
		public int ItemTypeId { get;   set; }
		/// <summary>
		/// Several flag-like members here are typed byte rather than bool, so callers compare
		/// numeric values. They default to 0, and of these only IsReadonly is set explicitly by the
		/// constructor.
		/// </summary>
		public byte IsExternal { get; set; }
		public int? LanguageId { get; set; }
		public int? LearningTypeId { get; set; }
		public string LearningContent { get; set; }
		public Guid? CertificateId { get; set; }
		public byte IsAvailableForLearners { get; set; }
		public byte IsVisibleInEducationCard { get; set; }
		public string Title { get; set; }
		public string TitleForLearners { get; set; }
		public string Description { get; set; }
		public int EducationTime { get; set; }
		public byte CanRescore { get; set; }
		public byte CanRescoreAfterExpiration { get; set; }
		/// <summary>
		/// The override spans are nullable, so null and 0 are distinct values. The units differ:
		/// the first two spans count months, and the second alert span counts weeks.
		/// </summary>
		public int? OverrideSpanMonths { get; set; }
		public int? OverrideAlertSpanMonths { get; set; }
		public int? Override2ndAlertSpanWeeks { get; set; }
		/// <summary>
		/// Each audit group (date, name and user id for create, modify and delete) is nullable, so
		/// an item that is unsaved or not deleted can leave them unset.
		/// </summary>
		public DateTime? Created { get; set; }
		public string CreatedBy { get; set; }
		public int? CreatedByUserId { get; set; }
		public DateTime? Modified { get; set; }
		public string ModifiedBy { get; set; }
		public int? ModifiedByUserId { get; set; }
		public DateTime? Deleted { get; set; }
		public string DeletedBy { get; set; }
		public int? DeletedByUserId { get; set; }
		public int Version { get; set; }
		public int? OverrideInitialMonths { get; set; }
		public int? RequalificationPeriodType { get; set; }
		public int? RequalificationSpanMonths { get; set; }
		public byte IsReadonly { get; set; }

		public string Tag { get; set; }
		public string Tag2 { get; set; }

		/// <summary>
		/// PK of UserId, PG or Mandator
		/// </summary>
		public int OwnerId { get; set; }
		/// <summary>
		/// Declared nullable, but the constructor sets it to 2, so it is null only if a caller
		/// clears it.
		/// </summary>
		public int? RightGlobal { get; set; }
		public bool IsLinkGenerated { get; set; }
		public bool IsInfoLinkGenerated { get; set; }

		public Guid? ImageFileId { get; set; }

		public string TrainerInfo { get; set; }
        public bool IsRateable { get; set; }
        public bool ShowRatingFromOthers { get; set; }
        public bool IsAvailableForEduCatalog { get; set; }
        public bool IsRestrictedByTargetGroup { get; set; }
        /// <summary>
        /// Nullable decimal, so having no cost (null) is distinct from a cost of 0.
        /// </summary>
        public decimal? Costs { get; set; }
        public string CancellationPolicy { get; set; }
        public string Requirements { get; set; }
        public Guid? ContactId { get; set; }
        public bool IsPermissionRequired { get; set; }
        public int? MaximumParticipants { get; set; }
        public int? DeleteAfterYears { get; set; }

        public byte HasEducationTimePrecondition { get; set; }
		public Guid? FirstReminderVariantTemplateId { get; set; }
		public Guid? SecondReminderVariantTemplateId { get; set; }
        public Guid? ExpirationReminderVariantTemplateId { get; set; }
        public Guid? BeginReminderVariantTemplateId { get; set; }
		public int? RatingReminderWeeks { get; set; }
		/// <summary>
		/// Non-nullable enum: if never assigned, it holds the enum's zero value.
		/// </summary>
		public Veldabex.Core.Enums.CertificationType CertificationType { get; set; }
		public byte? CertYearlyInterval { get; set; }
		public short? CertYearlyStartYear { get; set; }
		public Guid? ManagerFirstReminderNotificationVariantId { get; set; }
		public Veldabex.Core.Enums.ManagerReCertNotificationRecipient? ManagerFirstReminderNotificationRecipients { get; set; }
		public Guid? ManagerSecondReminderNotificationVariantId { get; set; }
		public Veldabex.Core.Enums.ManagerReCertNotificationRecipient? ManagerSecondReminderNotificationRecipients { get; set; }

		public string ContentOwner { get; set; }

		public string InfoUrl { get; set; }

		/// <summary>
		/// Seeds Version 0, IsReadonly 0, OwnerId -1 and RightGlobal 2. The bool assignments repeat
		/// their type's false default. Every other member keeps its CLR default, for example
		/// Guid.Empty for Id and null for strings and nullable members.
		/// </summary>
		public Item()
		{
			Version = 0;
			IsReadonly = 0;
			OwnerId = -1;
			RightGlobal = 2;
			IsLinkGenerated = false;
			IsInfoLinkGenerated = false;
            IsAvailableForEduCatalog = false;
            IsRestrictedByTargetGroup = false;
            IsPermissionRequired = false;
        }
	}
}
