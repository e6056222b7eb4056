/*
 * Implements the video temporary-version operations by handing them to DbVersionData. Creating one
 * runs sp_CreateVideoTempVersion with the video's fields and writes the returned version back onto
 * the same Video object. Removing one deletes that version's row from tblVideos, keyed by the id
 * column.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Temporary versions of videos (table tblVideos).
    /// </summary>
    [ComVisible(true)]
    public class DbVideoData : IVideoData
    {
        public Result<Video> CreateTempVersion(Video video)
        {
            // video.Version is passed in as the starting @version. On success the lambda
            // overwrites video.Version, and the same instance is returned as the value.
            return DbVersionData.CreateTempVersion("sp_CreateVideoTempVersion", new
            {
                id = video.Id,
                mandator_id = video.MandatorId,
                platformType = video.PlatformTypeInfo,
                embeddingCode = video.EmbeddingCode,
                thresholdPercent = video.ThresholdPercent,
                durationSeconds = video.DurationSeconds,
                learningObjective = video.LearningObjective,
                customPropertiesJson = video.CustomPropertiesJson
            }, video.Version, video, version => video.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            // Reduces the Result to a bool, so the failure message (SqlException or non-zero
            // return code) is dropped here.
            return DbVersionData.DeleteTempVersion(id, version, "tblVideos", "id").Success;
        }
    }
}
