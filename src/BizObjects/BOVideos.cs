/*
 * Provides static data access for video items through stored procedures. It loads a video together
 * with its platform type using Dapper multi-mapping and records playback start, heartbeat and end
 * events. It also lists a learner's assigned videos, builds an id-to-title lookup for statistics,
 * and reads an info row through DbAccess. Each method opens and disposes its own connection, and
 * the only shared state is the logger. The playback and list methods log a SqlException and return
 * a failed Result, while the select methods let exceptions propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects
{
    [ComVisible(true)]
    public class BOVideos
    {

        /// <summary>
        /// Shared by all methods, but only the SqlException handlers write to it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOVideos));

        /// <summary>
        /// Get video by Id and optional versionNumber or most recent by default
        /// </summary>
        /// <param name="version">Optional</param>
        public static VideoModel SelectItem(Guid videoId, int? version, IAppUser appUser, bool ignoreItemRightCheck = false)
        {
            // The anonymous object's properties become @id, @userId, @ignoreItemRightCheck and
            // @version. The check is skipped when the caller asks for that or the user holds
            // FcnIsAuthorizedForAllItems. A null version is sent as a database null.
            var parameters = new DynamicParameters();
            parameters.AddDynamicParams(new { id = videoId, userId = appUser.UserId, ignoreItemRightCheck = ignoreItemRightCheck || appUser.HasFunction(Function.FcnIsAuthorizedForAllItems), version });

            // Registers @currentStatusPercentage as an output parameter, as GetVideoWithUser does,
            // but this method never reads it back.
            parameters.Add("@currentStatusPercentage", DbType.Double, direction: ParameterDirection.Output);

            using (IDbConnection conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();

                // splitOn "Id" splits each row at the next column named Id after the first column.
                // Columns before that split fill VideoModel, and the rest fill
                // VideoPlatformTypeDTO, whose ID property matches case-insensitively.
                var result = conn.Query<VideoModel, VideoPlatformTypeDTO, VideoModel>(
                    "sp_GetVideoWithUser",
                    (videoModel, videoPlatformTypeDTO) =>
                    {
                        videoModel.PlatformTypeInfo = VideoPlatformTypeFactory.GetVideoPlatformType(videoPlatformTypeDTO);
                        return videoModel;
                    },
                    parameters,
                    commandType: CommandType.StoredProcedure,
                    splitOn: "Id",
                    commandTimeout: Database.CommandTimeout
                    );

                // Returns null when the procedure yields no row.
                return result.FirstOrDefault();
            }
        }

        public static VideoPlatformTypeInfo GetPlatformTypeInfo(VideoPlatformType platformType)
        {
            // Unknown is answered without a database round trip.
            if (platformType == VideoPlatformType.Unknown)
            {
                return new UnknownVideoPlatformTypeInfo();
            }

            using (IDbConnection conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();

                // SingleOrDefault throws if more than one row comes back. With no row, a null DTO
                // is handed to the factory as is.
                var dto = conn.Query<VideoPlatformTypeDTO>(
                    "sp_GetVideoPlatformTypeById",
                     new { platformType = (int)platformType },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout
                    )
                    .SingleOrDefault();

                return VideoPlatformTypeFactory.GetVideoPlatformType(dto);
            }
        }

        /// <summary>
        /// Get video by Id and optional versionNumber or most recent by default
        /// </summary>
        /// <param name="version">Optional</param>
        /// <param name="currentStatusPercentage">
        /// Fetch the current completion percentage at the same time as the video item.
        /// Saves one extra query when both item and status are fetched.
        /// </param>
        public static VideoModel GetVideoWithUser(Guid videoId, int? version, IAppUser appUser, out double? currentStatusPercentage)
        {

            var parameters = new DynamicParameters();
            // Unlike SelectItem, there is no caller override here, so only the user's
            // FcnIsAuthorizedForAllItems function can skip the item right check.
            parameters.AddDynamicParams(new
            {
                id = videoId,
                userId = appUser.UserId,
                ignoreItemRightCheck = appUser.HasFunction(Function.FcnIsAuthorizedForAllItems), version
            });
            // Passing null as the value with DbType.Double makes this a typed output parameter
            // that is read back after the query.
            parameters.Add("@currentStatusPercentage", null, DbType.Double, ParameterDirection.Output);

            using (IDbConnection conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();

                var result = conn.Query<VideoModel, VideoPlatformTypeDTO, VideoModel>(
                    "sp_GetVideoWithUser",
                    (videoModel, videoPlatformTypeDTO) =>
                    {
                        videoModel.PlatformTypeInfo = VideoPlatformTypeFactory.GetVideoPlatformType(videoPlatformTypeDTO);
                        return videoModel;
                    },
                    parameters,
                    commandType: CommandType.StoredProcedure,
                    splitOn: "Id",
                    commandTimeout: Database.CommandTimeout
                    );

                // Dapper fills output parameters only once the reader is closed. The default
                // buffered Query has read all rows by this point, so the value is available here.
                // It is null if the procedure leaves it unset.
                currentStatusPercentage = parameters.Get<double?>("@currentStatusPercentage");

                return result.FirstOrDefault();
            }
        }

        public static VideoPlatformTypeInfo SelectVideoSourceType(int videoPlatformTypeId)
        {
            using (IDbConnection conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();

                // Maps the row straight into VideoPlatformTypeInfo without going through
                // VideoPlatformTypeFactory, unlike GetPlatformTypeInfo. Returns null when no row
                // matches.
                return conn.QueryFirstOrDefault<VideoPlatformTypeInfo>(
                    "sp_GetVideoPlatformType",
                     new { videoPlatformTypeId },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout
                );
            }
        }

        public static Result<int> RegisterHeartbeat(VideoPlaybackInfo playbackInfo, Guid mandatorId)
        {
            // Every public property of playbackInfo becomes a parameter of the same name.
            var parameters = new DynamicParameters(playbackInfo);
            // The heartbeat interval is looked up from the mandator on every call, so each
            // heartbeat costs an extra mandator lookup.
            parameters.Add("@VideoHeartbeatSeconds", BOMandator.GetMandator(mandatorId).VideoHeartbeatSeconds, DbType.Int32);
            // Captures the procedure's RETURN value, which is read after Execute.
            parameters.Add("@RetVal", null, DbType.Int32, ParameterDirection.ReturnValue);

            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    connection.Execute(
                        "sp_SetVideoPlaybackHeartbeat",
                        parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    );

                    var retVal = parameters.Get<int>("@RetVal");

                    // A return value of 0 becomes Ok(0). Any other value, for example 2, becomes a
                    // failure whose message arguments carry that value.
                    return retVal == 0
                        ? Result.Ok(retVal)
                        : Result.Fail<int>("Non zero return value {0} from sp_SetVideoPlaybackHeartbeat", retVal);
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught, so other exceptions, such as one from
                    // GetMandator, reach the caller.
                    log.Error("SQL Exception while executing sp_SetVideoPlaybackHeartbeat", ex);
                    return Result.Fail<int>(ex.Message);
                }
            }
        }


        /// <param name="changeReason">Currently, this related to the changeReason for setting new Status</param>
        public static Result<Guid> StartPlayback(VideoPlaybackInfo playbackInfo, DateTime? eventDate = null, int? startedByUserId = null, StatusChangeReasons changeReason = StatusChangeReasons.VideoEndedByUser)
        {
            // Only these playbackInfo fields are sent, alongside the optional arguments. Null
            // arguments go as database nulls, and changeReason is sent as its underlying integer.
            // Its default is VideoEndedByUser even for a start event.
            var parameters = new DynamicParameters(new { playbackInfo.UserId, playbackInfo.VideoId, playbackInfo.PositionSeconds, eventDate, startedByUserId, changeReason });

            // The procedure writes the new segment's id into this output parameter.
            parameters.Add("@SegmentId", null, DbType.Guid, ParameterDirection.Output);

            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    connection.Execute(
                        "sp_SetVideoPlaybackStarted",
                        parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    );

                    // The id is read after Execute returns and is handed back in the Result.
                    var segmentId = parameters.Get<Guid>("@SegmentId");

                    return Result.Ok(segmentId);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_SetVideoPlaybackStarted", ex);
                    return Result.Fail<Guid>(ex.Message);
                }
            }
        }

        /// <param name="changeReason">value is ignored if video is already finished</param>
        public static Result<int> EndPlayback(VideoPlaybackInfo playbackInfo, DateTime? eventDate = null, int? endedByUserId = null, StatusChangeReasons changeReason = StatusChangeReasons.VideoEndedByUser)
        {
            // Unlike StartPlayback, this also sends playbackInfo.SegmentId.
            var parameters = new DynamicParameters(new { playbackInfo.UserId, playbackInfo.VideoId, playbackInfo.PositionSeconds, playbackInfo.SegmentId, eventDate, endedByUserId, changeReason }
            );
            parameters.Add("@RetVal", null, DbType.Int32, ParameterDirection.ReturnValue);

            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    connection.Execute(
                        "sp_SetVideoPlaybackEnded",
                        parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    );

                    // Read after Execute. Zero means success and anything else becomes a failure,
                    // the same rule RegisterHeartbeat uses.
                    int retVal = parameters.Get<int>("@RetVal");

                    return retVal == 0
                        ? Result.Ok(retVal)
                        : Result.Fail<int>("Non zero return value {0} from sp_SetVideoPlaybackEnded", retVal);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_SetVideoPlaybackEnded", ex);
                    return Result.Fail<int>(ex.Message);
                }
            }
        }

        public static Result<List<LearnerVideoItem>> GetAssignedVideosForLearner(int learnerUserId, string applicationPath)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // The non-generic Query yields dynamic rows, so the Select result is dynamic.
                    // Cast turns it into typed LearnerVideoItem values before ToList.
                    var result = connection.Query(
                        "sp_GetAssignedVideosForLearner",
                        new { learnerUserId },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    )
                    .Select((v) => MapLearnerVideoItem(v, applicationPath))
                    .Cast<LearnerVideoItem>()
                    .ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_GetAssignedVideosForLearner", ex);
                    return Result.Fail<List<LearnerVideoItem>>(ex.Message);
                }
            }
        }

        public static Result<Dictionary<Guid, string>> GetVideosForStatistics(Guid mandator_id)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // Keys are built from row.id's string form, so both a uniqueidentifier and a
                    // string column parse. An unparsable id throws FormatException, and a
                    // duplicate id throws ArgumentException. Neither is caught by the SqlException
                    // handler.
                    var result = connection.Query(
                        "sp_GetVideosForStatistics",
                        new { mandator_id },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    )
                    .ToDictionary(
                       row => (Guid)new Guid(row.id.ToString()),
                       row => (string)row.title);

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_GetVideosForStatistics", ex);
                    return Result.Fail<Dictionary<Guid, string>>(ex.Message);
                }
            }
        }

        /// <summary>
        /// Converts one dynamic row from sp_GetAssignedVideosForLearner into the learner DTO. Casts
        /// to non-nullable types throw if the column is null, while potentialEduTimeMinutes and
        /// image_file_id may be null.
        /// </summary>
        private static LearnerVideoItem MapLearnerVideoItem(dynamic videoItem, string applicationPath)
        {
            var imageId = (Guid?)videoItem.image_file_id;
            // With applicationPath "/app" and an image id, this gives
            // "/app/Anonym/GetImage.aspx?fileId=" followed by the GUID in its hyphenated form.
            // With no image id the URL stays null.
            var imageUrl = imageId.HasValue ? $"{applicationPath}/Anonym/GetImage.aspx?fileId={imageId}" : null;

            // Dates are written in the round-trip "O" format with the invariant culture, so
            // clients get an ISO 8601 string whatever the server culture is.
            var result = new LearnerVideoItem()
            {
                Id = ((Guid)videoItem.id).ToString(),
                DurationSeconds = (int)videoItem.durationSeconds,
                Created = ((DateTime)videoItem.created).ToString("O", CultureInfo.InvariantCulture),
                Description = (string)videoItem.description,
                PotentialEduTimeMinutes = (int?)videoItem.potentialEduTimeMinutes,
                EmbeddingCode = (string)videoItem.embeddingCode,
                ImageUrl = imageUrl,
                ItemStatus = (int)videoItem.itemStatus,
                PercentageComplete = (float)videoItem.percentageComplete,
                Title = (string)videoItem.title,
                VideoPlatformType = (string)videoItem.videoPlatformType
            };

            // The modified value goes through CommonHelper.GetDate rather than a cast, and
            // Modified is left unset when GetDate returns no date.
            DateTime? modified = CommonHelper.GetDate(videoItem.modified);
            if (modified.HasValue)
                result.Modified = modified.Value.ToString("O", CultureInfo.InvariantCulture);

            return result;
        }


        public static DataRow GetInfoDetails(Guid id, int? version)
        {
            var sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@item_id", id));
            if (version != null && version.Value > 0) sqlParams.Add(new SqlParameter("@version", version));

            var db = new DbAccess();
            try
            {
                DataSet ds;
                db.GetDataSetRows(out ds, "sp_GetItemInfoVideo", sqlParams);
                // Guards against an empty result, which returns null after the connection is
                // closed.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0].Rows[0];
                }
            }
            finally
            {
                // Runs even when GetDataSetRows throws, so the connection is always closed.
                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Second type in the SelectItem and GetVideoWithUser multi-mapping and input to
        /// VideoPlatformTypeFactory. It receives the columns from the split column Id onward, which
        /// binds to ID case-insensitively.
        /// </summary>
        public class VideoPlatformTypeDTO
        {
            public int ID { get; set; }

            public bool IsEmbeddedSource { get; set; }

            public string Name { get; set; }
        }
    }
}
