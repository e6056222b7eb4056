/*
 * Maps topic areas field by field between the TopicAreaModel UI model and the TopicArea DTO,
 * including the creation, modification and deletion audit fields, and returns a Result that fails
 * on null input. Unlike the theme and video mappers, the mandator id travels inside the model. The
 * reverse mapping can fill a caller-supplied model instead of a new one.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class TopicAreaMapper
    {
        /// <summary>
        /// Maps a TopicAreaModel UI model to a TopicArea DTO.
        /// </summary>
        public static Result<TopicArea> MapViewToDto(TopicAreaModel model)
        {
            if (model == null)
                return Result.Fail<TopicArea>("Can't map from a null TopicAreaModel.");

            // Only Id is defaulted: a null model Id becomes Guid.Empty, and every other value,
            // MandatorId included, is copied as it stands.
            var topicArea = new TopicArea
            {
                Id = model.Id ?? Guid.Empty,
                Mandator_Id = model.MandatorId,
                Image_File_Id = model.ImageFileId,
                LocalizedTitle_Id = model.LocalizedTitleId,
                LocalizedTitleForLearners_Id = model.LocalizedTitleForLearnersId,
                LocalizedDescription_Id = model.LocalizedDescriptionId,
                Contact_Id = model.ContactId,
                Tag = model.Tag,
                IsLinkGenerated = model.IsLinkGenerated,
                SortOrder = model.SortOrder,
                Created = model.Created,
                CreatedBy = model.CreatedBy,
                CreatedBy_User_Id = model.CreatedByUserId,
                Deleted = model.Deleted,
                DeletedBy = model.DeletedBy,
                DeletedBy_User_Id = model.DeletedByUserId,
                Modified = model.Modified,
                ModifiedBy = model.ModifiedBy,
                ModifiedBy_User_Id = model.ModifiedByUserId
            };

            return Result.Ok(topicArea);
        }

        /// <summary>
        /// Maps a TopicArea DTO back to a TopicAreaModel UI model.
        /// </summary>
        public static Result<TopicAreaModel> MapDtoToView(TopicArea dto, TopicAreaModel model = null)
        {
            // A null dto fails even when a model is supplied, and that model is then left
            // untouched.
            if (dto == null)
                return Result.Fail<TopicAreaModel>("Can't map from a null DTO.");
            
            // When a model is passed, that same instance is updated and returned inside the
            // Result, so the caller's object changes; properties not listed below keep their prior
            // values.
            var topicArea = model ?? new TopicAreaModel();

            // Every listed field is overwritten with whatever the DTO holds, so a partly filled
            // model does not keep its own values for these.
            topicArea.Id = dto.Id;
            topicArea.MandatorId = dto.Mandator_Id;
            topicArea.ImageFileId = dto.Image_File_Id;
            topicArea.LocalizedTitleId = dto.LocalizedTitle_Id;
            topicArea.LocalizedTitleForLearnersId = dto.LocalizedTitleForLearners_Id;
            topicArea.LocalizedDescriptionId = dto.LocalizedDescription_Id;
            topicArea.ContactId = dto.Contact_Id;
            topicArea.Tag = dto.Tag;
            topicArea.IsLinkGenerated = dto.IsLinkGenerated;
            topicArea.SortOrder = dto.SortOrder;
            topicArea.Created = dto.Created;
            topicArea.CreatedBy = dto.CreatedBy;
            topicArea.CreatedByUserId = dto.CreatedBy_User_Id;
            topicArea.Deleted = dto.Deleted;
            topicArea.DeletedBy = dto.DeletedBy;
            topicArea.DeletedByUserId = dto.DeletedBy_User_Id;
            topicArea.Modified = dto.Modified;
            topicArea.ModifiedBy = dto.ModifiedBy;
            topicArea.ModifiedByUserId = dto.ModifiedBy_User_Id;

            return Result.Ok(topicArea);
        }
    }
}
