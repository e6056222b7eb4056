/*
 * Converts target groups between the user-management model and the DTO. Going to the DTO, it takes
 * the mandator id and acting user id from the caller and defaults a missing versioning id and
 * version. It resolves the owner as the item mapper does and copies the audit fields from
 * ModifiedData. Going back, it builds a fresh Authorization from the global right and owner with
 * an empty per-id rights dictionary. It does not restore the audit fields or the mandator id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class TargetGroupMapper
	{
		#region Members

		/// <summary>
		/// ModifiedData and Authorization are read without null fallbacks, so both must be set on
		/// the model. OwnerId takes NewOwnerId only when it is above zero. ShouldSendMail... is
		/// passed to NoTestExpirationAlert unchanged.
		/// </summary>
		public static Result<TargetGroup> MapViewToDto(TargetGroupModel model, Guid mandatorId, int currentUserId)
		{
			if (model == null)
				return Result.Fail<TargetGroup>("Can't map from a null model");

			var dto = new TargetGroup
			{
				Id = model.Id,
				VersioningId = model.VersioningId ?? Guid.Empty,
				MandatorId = mandatorId,
				Version = model.Version ?? 1,
				Title = model.Title,
				TitleForLearnersAdmin = model.TitleForLearners, //NOTE: The model contains a title for learners, however the learners selfservice is wired to expect an admin title
				Description = model.Description,
				UserId = currentUserId,
				VisibleOnStartPage = model.VisibleOnStartPage,
				NoTestExpirationAlert = model.ShouldSendMailForReQualificationAndReCertificationToUsersInTG,
				OwnerId = model.Authorization.NewOwnerId > 0 ? model.Authorization.NewOwnerId : model.Authorization.OwnerId,
				RightGlobal = model.Authorization.Global,
				Modified = model.ModifiedData.Modified,
				ModifiedBy = model.ModifiedData.ModifiedBy,
				Created = model.ModifiedData.Created,
				CreatedBy = model.ModifiedData.CreatedBy
			};

			return Result.Ok(dto);
		}

		public static Result<TargetGroupModel> MapDtoToView(TargetGroup dto)
		{
			if (dto == null)
				return Result.Fail<TargetGroupModel>("DTO is null, mapping failed.");

			// A null VersioningId becomes Guid.Empty. NoTestExpirationAlert maps back unchanged.
			// The empty dictionary gives the Authorization no per-id rights.
			var model = new TargetGroupModel
			{
				Id = dto.Id,
				VersioningId = dto.VersioningId ?? Guid.Empty,
				Version = dto.Version,
				Title = dto.Title,
				TitleForLearners = dto.TitleForLearnersAdmin, //NOTE: The model contains a title for learners, however the learners selfservice is wired to expect an admin title
				Description = dto.Description,
				VisibleOnStartPage = dto.VisibleOnStartPage,
				ShouldSendMailForReQualificationAndReCertificationToUsersInTG = dto.NoTestExpirationAlert,
				Authorization = new Authorization.Authorization(dto.RightGlobal, dto.OwnerId, new Dictionary<Guid, Core.Enums.Right>())
			};

			return Result.Ok(model);
		}

		#endregion
	}
}
