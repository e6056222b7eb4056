/*
 * Converts rating categories between the model and the DTO. It copies the localized title and
 * description ids, the comment flag, the sort order and the created, deleted and modified audit
 * fields both ways. MandatorId comes from the model rather than a parameter. MapDtoToView either
 * updates a supplied model or creates a new one.
 */
using System;
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class RatingCategoryMapper
	{
		#region MembersStatic

		public static Result<RatingCategory> MapViewToDto(RatingCategoryModel model)
		{
			if (model == null)
			{
				return Result.Fail<RatingCategory>("Can't map from a null RatingCategoryModel.");
			}
			// A missing Id becomes Guid.Empty. All other values are copied unchanged.
			return Result.Ok(
				new RatingCategory
				{
					Id = model.Id ?? Guid.Empty,
					MandatorId = model.MandatorId,
					LocalizedTitleId = model.LocalizedTitleId,
					LocalizedTitleForLearnersId = model.LocalizedTitleForLearnersId,
					LocalizedDescriptionId = model.LocalizedDescriptionId,
					IsCommentPossible = model.IsCommentPossible,
					SortOrder = model.SortOrder,
					Created = model.Created,
					CreatedBy = model.CreatedBy,
					CreatedByUserId = model.CreatedByUserId,
					Deleted = model.Deleted,
					DeletedBy = model.DeletedBy,
					DeletedByUserId = model.DeletedByUserId,
					Modified = model.Modified,
					ModifiedBy = model.ModifiedBy,
					ModifiedByUserId = model.ModifiedByUserId,
				});
		}

		public static Result<RatingCategoryModel> MapDtoToView(RatingCategory dto, RatingCategoryModel model = null)
		{
			if (dto == null)
			{
				return Result.Fail<RatingCategoryModel>("Can't map from a null Message DTO.");
			}
			// A supplied model is updated in place and returned as result.Value, so the caller's
			// instance reflects these assignments.
			var result = model ?? new RatingCategoryModel();
			result.Id = dto.Id;
			result.MandatorId = dto.MandatorId;
			result.LocalizedTitleId = dto.LocalizedTitleId;
			result.LocalizedTitleForLearnersId = dto.LocalizedTitleForLearnersId;
			result.LocalizedDescriptionId = dto.LocalizedDescriptionId;
			result.IsCommentPossible = dto.IsCommentPossible;
			result.SortOrder = dto.SortOrder;
			result.Created = dto.Created;
			result.CreatedBy = dto.CreatedBy;
			result.CreatedByUserId = dto.CreatedByUserId;
			result.Deleted = dto.Deleted;
			result.DeletedBy = dto.DeletedBy;
			result.DeletedByUserId = dto.DeletedByUserId;
			result.Modified = dto.Modified;
			result.ModifiedBy = dto.ModifiedBy;
			result.ModifiedByUserId = dto.ModifiedByUserId;

			return Result.Ok(result);
		}
		#endregion
	}
}
