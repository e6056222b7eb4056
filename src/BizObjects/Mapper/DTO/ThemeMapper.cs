/*
 * Converts between the content-management ThemeModel and the Theme DTO, wrapping each outcome in a
 * Result. On the way to the DTO, the mandator comes from the caller and boolean options become 0/1
 * flags. On the way back, an optional Item DTO is mapped first through ItemMapper and its
 * properties are copied onto the model by reflection; Theme values then overwrite the shared
 * fields. Null input yields a failed Result instead of an exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class ThemeMapper
    {
        /// <summary>
        /// Maps a ThemeModel UI model to a Theme DTO.
        /// </summary>
        public static Result<Theme> MapViewToDto(ThemeModel model, Guid mandatorId)
        {
            if (model == null)
                return Result.Fail<Theme>("Can't map from a null model");

            // A theme without an Id gets Guid.Empty and a missing Version becomes 1; MandatorId
            // comes from the argument, not the model. Each boolean option becomes 1 for true and 0
            // for false, and a null TargetDevice becomes 0.
            var theme = new Theme
            {
                Id = model.Id ?? Guid.Empty,
                MandatorId = mandatorId,
                Version = model.Version ?? 1,

                // Theme-specific properties
                Url = model.URL,
                Published = model.Published,
                ImportedDate = model.Imported,
                DisplayInEducationOffer_old = model.DisplayInEducationOffer_old,
                IsExercise = model.IsExercise,
                ThemeViewerOptions = (int)model.ThemeViewerOptions,
                ThemeVersion = model.ThemeVersion,
                KeepScormDataDays = model.KeepScormDataDays,

                // Bool to Int conversions
                CalcStatusIncludeCompleted = model.ThemeMustBeComplete ? 1 : 0,
                CalcStatusIncludeExercises = model.AllExercisesMustBeCorrect ? 1 : 0,
                CalcStatusIncludeExams = model.TestsMustBePassed ? 1 : 0,
                CalcStatusUseBestValues = 0, // Explicitly setting to 'No' for now

                StatusThreshold = model.StatusThreshold,

                Manifest_id = model.ManifestId,
                Player_id = model.PlayerId,
                ImportPath = model.FolderName,
                ImportedBy_user_id = model.ImportedByUserId,
                TargetDevice = (int)(model.TargetDevice ?? 0), // Cast nullable enum

                LearningObjective = model.LearningObjective,
                LearningDuration = model.LearningDuration,
                ThemeWidth = model.ThemeWidth,
                ThemeHeight = model.ThemeHeight,
                DoPseudonymiseScormData = model.DoPseudonymiseScormData,

                UpdateNotificationMailsending = model.UpdateNotificationMailsending,
                UpdateNotificationText = model.UpdateNotificationText
            };

            return Result.Ok(theme);
        }

        /// <summary>
        /// Maps a Theme DTO back to the flat ThemeModel UI model.
        /// This version merges data from both the Theme and Item DTOs.
        /// </summary>
        /// <param name="themeDto">The source Theme DTO.</param>
        /// <param name="itemDto">The source Item DTO.</param>
        public static Result<ThemeModel> MapDtoToView(Theme themeDto, Item itemDto)
        {
            // Either DTO may be null, but not both; with only an Item, the theme-specific
            // properties keep their ThemeModel defaults.
            if (themeDto == null && itemDto == null)
                return Result.Fail<ThemeModel>("Both source DTOs are null, mapping failed.");

            var themeModel = new ThemeModel();

            // --- Step 1: Map from Item DTO (if it exists) ---
            if (itemDto != null)
            {
                // Any failure from ItemMapper stops the mapping, and its own error text is
                // replaced by a generic message.
                var itemResult = ItemMapper.MapDtoToView(itemDto);
                if (itemResult.Failure)
                    return Result.Fail<ThemeModel>("Item mapping failed");

                // Copies the item model's properties onto the theme model by reflection before any
                // theme values are written, so Theme fields win wherever both set the same
                // property.
                WELRODOR.Utils.Reflection.CopyProperties(itemResult.Value, themeModel);
            }

            // --- Step 2: Map from Theme DTO (if it exists), overwriting where appropriate ---
            if (themeDto != null)
            {
                // Theme-specific properties (ThemeModel : ItemModel)
                themeModel.Id = themeDto.Id;
                // Id and Version from the Theme replace whatever the item copy set.
                themeModel.Version = themeDto.Version;
                themeModel.Imported = themeDto.ImportedDate;
                themeModel.KeepScormDataDays = themeDto.KeepScormDataDays;

                // Int to Bool conversions
                themeModel.ThemeMustBeComplete = themeDto.CalcStatusIncludeCompleted == 1;
                // ThemeMustBeComplete above and these two flags read true only for exactly 1; any
                // other stored value, such as 2, gives false.
                themeModel.AllExercisesMustBeCorrect = themeDto.CalcStatusIncludeExercises == 1;
                themeModel.TestsMustBePassed = themeDto.CalcStatusIncludeExams == 1;
                themeModel.StatusThreshold = themeDto.StatusThreshold;

                themeModel.ManifestId = themeDto.Manifest_id;
                themeModel.PlayerId = themeDto.Player_id;
                // ImportPath maps back to FolderName, mirroring MapViewToDto.
                themeModel.FolderName = themeDto.ImportPath;
                themeModel.ImportedByUserId = themeDto.ImportedBy_user_id;

                themeModel.LearningObjective = themeDto.LearningObjective;
                themeModel.LearningDuration = themeDto.LearningDuration;
                themeModel.ThemeWidth = themeDto.ThemeWidth;
                themeModel.ThemeHeight = themeDto.ThemeHeight;
                themeModel.DoPseudonymiseScormData = themeDto.DoPseudonymiseScormData;

                themeModel.UpdateNotificationMailsending = themeDto.UpdateNotificationMailsending;
                themeModel.UpdateNotificationText = themeDto.UpdateNotificationText;
            }

            return Result.Ok(themeModel);
        }
    }
}
