/*
 * Converts items between the admin-tool item view model and the stored item DTO, in both
 * directions. A null source returns a failed Result instead of throwing. MapViewToDto turns
 * booleans into 0/1 bytes, fills in defaults for a missing id, version and modification data,
 * stamps the caller's mandator id, and resolves the owner from the authorization block.
 * MapDtoToView reverses the byte flags and casts the type id back to the enum. It starts from a
 * default authorization and then overwrites the owner and global right. The link and module
 * mappers call MapDtoToView and copy its properties onto their own models.
 */
using System;
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Authorization;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class ItemMapper
	{
		#region Members

		/// <summary>
		/// MandatorId always comes from the argument, never from the model. A missing Id becomes
		/// Guid.Empty and a missing Version becomes 1, so a new model with both null yields Id =
		/// Guid.Empty and Version = 1. Each bool flag is stored as 1 for true and 0 for false.
		/// </summary>
		public static Result<Core.DTO.Item> MapViewToDto(ItemModel model, Guid mandatorId)
		{
			if (model == null)
			{ return Result.Fail<Core.DTO.Item>("Can't map from a null ItemModel."); }

			// The EmptyData fallback lets a model without modification info still map; Modified
			// and ModifiedBy then come from that empty instance. model.Authorization has no such
			// fallback and is read directly below, so it must be set.
			var modData = model.ModifiedData ?? ModifiedData.EmptyData;

			// OwnerId prefers a pending new owner only when it is above zero. With OwnerId 7 and
			// NewOwnerId 0 the result is 7; with NewOwnerId 12 it is 12. ItemType is stored as its
			// integer value.
			var dto = new Core.DTO.Item
			{
				Id = model.Id ?? Guid.Empty,
				EducationTime = model.EducationTime,
				CanRescore = (byte)(model.CanRescore ? 1 : 0),
				HasEducationTimePrecondition = (byte)(model.HasEducationTimePrecondition ? 1 : 0),
				FirstReminderVariantTemplateId = model.FirstReminderVariantTemplateId,
				SecondReminderVariantTemplateId = model.SecondReminderVariantTemplateId,
				ExpirationReminderVariantTemplateId = model.ExpirationReminderVariantTemplateId,
				BeginReminderVariantTemplateId = model.BeginReminderVariantTemplateId,
				CanRescoreAfterExpiration = (byte)(model.CanRescoreAfterExpiration ? 1 : 0),
				CertificateId = model.CertificateId,
				Created = model.Created,
				CreatedBy = model.CreatedBy,
				CreatedByUserId = model.CreatedByUserId,
				Description = model.Description,
				IsAvailableForLearners = (byte)(model.IsAvailableForLearners ? 1 : 0),
				IsExternal = (byte)(model.IsExternal ? 1 : 0),
				IsInfoLinkGenerated = model.IsInfoLinkGenerated,
				IsLinkGenerated = model.IsLinkGenerated,
				IsVisibleInEducationCard = (byte)(model.IsVisibleInEducationCard ? 1 : 0),
				ItemTypeId = (int)model.ItemType,
				LanguageId = model.LanguageId,
				LearningContent = model.LearningContent,
				LearningTypeId = model.LearningTypeId,
				MandatorId = mandatorId,
				Modified = modData.Modified,
				ModifiedBy = modData.ModifiedBy,
				RequalificationPeriodType = model.RequalificationPeriodType,
				RequalificationSpanMonths = model.RequalificationSpanMonths,
				OverrideAlertSpanMonths = model.StatusOverrideAlertSpanMonths,
				Override2ndAlertSpanWeeks = model.StatusOverride2ndAlertSpanWeeks,
				OverrideSpanMonths = model.StatusOverrideSpanMonths,
				OverrideInitialMonths = model.StatusOverrideInitialSpanMonths,
				OwnerId = model.Authorization.NewOwnerId > 0 ? model.Authorization.NewOwnerId : model.Authorization.OwnerId,
				RightGlobal = (int?)model.Authorization.Global,
				Tag = model.Tag,
				Tag2 = model.Tag2,
				Title = model.Title,
				TitleForLearners = model.TitleForLearners,
				Version = model.Version ?? 1,
				ImageFileId = model.ImageFileId,
				TrainerInfo = model.TrainerInfo,
				IsRateable = model.IsRateable,
				ShowRatingFromOthers = model.ShowRatingFromOthers,
				IsAvailableForEduCatalog = model.IsAvailableForEduCatalog,
				IsRestrictedByTargetGroup = model.IsRestrictedByTargetGroup,
				Costs = model.Costs,
				CancellationPolicy = model.CancellationPolicy,
				Requirements = model.Requirements,
				ContactId = model.ContactId,
				IsPermissionRequired = model.IsPermissionRequired,
				MaximumParticipants = model.MaximumParticipants,
				DeleteAfterYears = model.DeleteAfterYears,
				RatingReminderWeeks = model.RatingReminderWeeks,
				CertificationType = model.CertificationType,
				CertYearlyInterval = model.CertYearlyInterval,
				CertYearlyStartYear = model.CertYearlyStartYear,
				ManagerFirstReminderNotificationVariantId = model.ManagerFirstReminderNotificationVariantId,
				ManagerFirstReminderNotificationRecipients = model.ManagerFirstReminderNotificationRecipients,
				ManagerSecondReminderNotificationVariantId = model.ManagerSecondReminderNotificationVariantId,
				ManagerSecondReminderNotificationRecipients = model.ManagerSecondReminderNotificationRecipients,
				ContentOwner = model.ContentOwner,
				InfoUrl = model.InfoUrl
			};

			return Result.Ok(dto);
		}

		/// <summary>
		/// A byte flag reads as true only when it is exactly 1, so a stored 2 maps to false.
		/// Created, CreatedBy, Modified and MandatorId are not copied back into the model.
		/// </summary>
		public static Result<ItemModel> MapDtoToView(Core.DTO.Item item)
		{
			if (item == null)
			{ return Result.Fail<ItemModel>("Can't map from a null item."); }

			var model = new ItemModel
			{
				Id = item.Id,
				EducationTime = item.EducationTime,
				Authorization = Authorization.Authorization.DefaultAuthorization,
				CanRescore = item.CanRescore == 1,
				HasEducationTimePrecondition = item.HasEducationTimePrecondition == 1,
				FirstReminderVariantTemplateId = item.FirstReminderVariantTemplateId,
				SecondReminderVariantTemplateId = item.SecondReminderVariantTemplateId,
				ExpirationReminderVariantTemplateId = item.ExpirationReminderVariantTemplateId,
				BeginReminderVariantTemplateId = item.BeginReminderVariantTemplateId,
				CanRescoreAfterExpiration = item.CanRescoreAfterExpiration == 1,
				CertificateId = item.CertificateId,
				Description = item.Description,
				IsAvailableForLearners = item.IsAvailableForLearners == 1,
				IsExternal = item.IsExternal == 1,
				IsInfoLinkGenerated = item.IsInfoLinkGenerated,
				IsLinkGenerated = item.IsLinkGenerated,
				IsVisibleInEducationCard = item.IsVisibleInEducationCard == 1,
				ItemType = (Core.Enums.ItemType)item.ItemTypeId,
				LanguageId = item.LanguageId,
				LearningContent = item.LearningContent,
				LearningTypeId = item.LearningTypeId,
				RequalificationPeriodType = item.RequalificationPeriodType,
				RequalificationSpanMonths = item.RequalificationSpanMonths,
				StatusOverrideAlertSpanMonths = item.OverrideAlertSpanMonths,
				StatusOverride2ndAlertSpanWeeks = item.Override2ndAlertSpanWeeks,
				StatusOverrideSpanMonths = item.OverrideSpanMonths,
				StatusOverrideInitialSpanMonths = item.OverrideInitialMonths,
				Tag = item.Tag,
				Tag2 = item.Tag2,
				Title = item.Title,
				TitleForLearners = item.TitleForLearners,
				Version = item.Version,
				TrainerInfo = item.TrainerInfo,
				ImageFileId = item.ImageFileId,
				IsRateable = item.IsRateable,
				ShowRatingFromOthers = item.ShowRatingFromOthers,
				IsAvailableForEduCatalog = item.IsAvailableForEduCatalog,
				IsRestrictedByTargetGroup = item.IsRestrictedByTargetGroup,
				Costs = item.Costs,
				ContactId = item.ContactId,
				CancellationPolicy = item.CancellationPolicy,
				Requirements = item.Requirements,
				IsPermissionRequired = item.IsPermissionRequired,
				MaximumParticipants = item.MaximumParticipants,
				DeleteAfterYears = item.DeleteAfterYears,
				RatingReminderWeeks = item.RatingReminderWeeks,
				CertificationType = item.CertificationType,
				CertYearlyInterval = item.CertYearlyInterval,
				CertYearlyStartYear = item.CertYearlyStartYear,
				ManagerFirstReminderNotificationVariantId = item.ManagerFirstReminderNotificationVariantId,
				ManagerFirstReminderNotificationRecipients = item.ManagerFirstReminderNotificationRecipients,
				ManagerSecondReminderNotificationVariantId = item.ManagerSecondReminderNotificationVariantId,
				ManagerSecondReminderNotificationRecipients = item.ManagerSecondReminderNotificationRecipients,
				ContentOwner = item.ContentOwner,
				InfoUrl = item.InfoUrl
			};
			// The owner and global right are set after the initializer because the initializer
			// first assigns the authorization object they live on.
			model.Authorization.OwnerId = item.OwnerId;
			// RightGlobal is nullable and its Value is read directly. A DTO without a global right
			// therefore throws InvalidOperationException here rather than returning a failed
			// Result.
			model.Authorization.Global = (Core.Enums.Right)item.RightGlobal.Value;

			return Result.Ok(model);
		}

		#endregion
	}
}
