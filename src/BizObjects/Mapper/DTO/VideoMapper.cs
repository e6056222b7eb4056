using System;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class VideoMapper
    {
        /// <summary>
        /// Maps a VideoModel UI model to a Video DTO.
        /// </summary>
        public static Result<Video> MapViewToDto(VideoModel model, Guid mandatorId)
        {
            // A null model yields a failed Result rather than an exception.
            if (model == null)
                return Result.Fail<Video>("Can't map from a null model");

            // A null Id becomes Guid.Empty and a null Version becomes 1. A null PlatformTypeInfo
            // throws NullReferenceException when its ID is read.
            var video = new Video
            {
                Id = model.Id ?? Guid.Empty,
                MandatorId = mandatorId,
                Version = model.Version ?? 1,
                PlatformTypeInfo = (int)model.PlatformTypeInfo.ID,
                EmbeddingCode = model.EmbeddingCode,
                ThresholdPercent = model.ThresholdPercent,
                DurationSeconds = model.DurationSeconds,

                LearningObjective = model.LearningObjective,
                CustomPropertiesJson = model.CustomPropertiesJson
            };

            return Result.Ok(video);
        }

        /// <summary>
        /// Maps a Video DTO back to the flat VideoModel UI model.
        /// This version merges data from both the Video and Item DTOs.
        /// </summary>
        /// <param name="videoDto">The source Video DTO.</param>
        /// <param name="itemDto">The source Item DTO.</param>
        public static Result<VideoModel> MapDtoToView(Video videoDto, Item itemDto)
        {
            // Fails only when both DTOs are null; either one alone is enough to build a model.
            if (videoDto == null && itemDto == null)
                return Result.Fail<VideoModel>("Both source DTOs are null, mapping failed.");

            var videoModel = new VideoModel();

            // --- Step 1: Map from Item DTO (if it exists) ---
            if (itemDto != null)
            {
                // A failed item mapping fails the whole video mapping.
                var itemResult = ItemMapper.MapDtoToView(itemDto);
                if (itemResult.Failure)
                    return Result.Fail<VideoModel>("Item mapping failed");

                // Item values are copied first so that the video fields set below overwrite them.
                // Swapping the two steps would let item data win on any property both set.
                WELRODOR.Utils.Reflection.CopyProperties(itemResult.Value, videoModel);
            }

            // --- Step 2: Map from Video DTO (if it exists), overwriting where appropriate ---
            if (videoDto != null)
            {
                // Video-specific properties (VideoModel : ItemModel)
                videoModel.PlatformTypeInfo = BOVideos.SelectVideoSourceType(videoDto.PlatformTypeInfo);
                videoModel.EmbeddingCode = videoDto.EmbeddingCode;
                videoModel.ThresholdPercent = videoDto.ThresholdPercent;
                videoModel.DurationSeconds = videoDto.DurationSeconds;

                // Other simple, scalar properties
                videoModel.LearningObjective = videoDto.LearningObjective;
                videoModel.CustomPropertiesJson = videoDto.CustomPropertiesJson;
            }

            // With a null videoDto, only the copied item values are set.
            return Result.Ok(videoModel);
        }
    }
}
