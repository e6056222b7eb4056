using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Temporary versions of videos (table tblVideos).
    /// </summary>
    [ComVisible(true)]
    public class DbVideoData : IVideoData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbVideoData));

        public Result<Video> CreateTempVersion(Video video)
        {
            const string sp = "sp_CreateVideoTempVersion";
            var param = new DynamicParameters(new
            {
                id = video.Id,
                mandator_id = video.MandatorId,
                platformType = video.PlatformTypeInfo,
                embeddingCode = video.EmbeddingCode,
                thresholdPercent = video.ThresholdPercent,
                durationSeconds = video.DurationSeconds,
                learningObjective = video.LearningObjective,
                customPropertiesJson = video.CustomPropertiesJson
            });
            param.Add("@version", video.Version, DbType.Int32, ParameterDirection.InputOutput);

            using (var connection = Database.CreateConnection())
            {
                try
                {
                    connection.Execute(sp, param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in CreateTempVersion: " + ex);
                    return Result.Fail<Video>($"SqlException occurred calling {sp}, check the log for details.");
                }
            }

            video.Version = param.Get<int>("@version");
            return Result.Ok(video);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, "tblVideos", "id").Success;
        }
    }
}
