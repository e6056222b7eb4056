/*
 * Converts between the external-item view model and the ExternalItem DTO in both directions and
 * reports failure through Result. On the way back to the view, ItemMapper maps the generic Item
 * part first, and the external-item fields are then written over it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class ExternalItemMapper
    {
        public static Result<ExternalItem> MapViewToDto(ExternalItemModel model)
        {

            if (model == null)
            {
                return Result.Fail<ExternalItem>("Can't map from a null model");
            }

            // Id defaults to Guid.Empty and Version to 1 when absent. The view's LearningTarget is
            // stored as Target on the DTO.
            var dto = new ExternalItem
            {
                Id = model.Id ?? Guid.Empty,
                Version = model.Version ?? 1,

                StartDate = model.StartDate,
                EndDate = model.EndDate,
                Target = model.LearningTarget,
                Organizer = model.Organizer,
                CourseUnits = model.CourseUnits,
                Location = model.Location,
                ExternalItemCategoryId = model.ExternalItemCategoryId,
            };

            return Result.Ok(dto);
        }

        public static Result<ExternalItemModel> MapDtoToView(ExternalItem dto, Item itemDto)
        {

            // Mapping succeeds when at least one DTO is given, and a missing part leaves its
            // fields at their defaults.
            if (dto == null && itemDto == null)
            {
                return Result.Fail<ExternalItemModel>("Both source DTOs are null, mapping failed.");
            }

            var model = new ExternalItemModel();

            var itemMapResult =
                itemDto != null
                ? ItemMapper.MapDtoToView((Item)itemDto)
                : null;

            if (itemMapResult != null)
            {
                // If the item mapping fails, the whole mapping fails rather than returning a
                // partly filled model.
                if (itemMapResult.Failure)
                {
                    return Result.Fail<ExternalItemModel>("Item mapping failed");
                }

                WELRODOR.Utils.Reflection.CopyProperties(itemMapResult.Value, model);
            }
            if (dto != null)
            {
                model.StartDate = dto.StartDate;
                model.EndDate = dto.EndDate;
                // This reverses the Target/LearningTarget rename in MapViewToDto, so both sides
                // must change together.
                model.LearningTarget = dto.Target;
                model.Organizer = dto.Organizer;
                model.CourseUnits = dto.CourseUnits;
                model.Location = dto.Location;
                model.ExternalItemCategoryId = dto.ExternalItemCategoryId;
            }
            return Result.Ok(model);
        }
    }
}
