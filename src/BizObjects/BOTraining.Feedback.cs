/*
 * Loads feedback tiles for a learner, checks whether a user is booked on a training title or
 * belongs to its organizer, and fetches feedback statistics for a training title or event. Tile
 * loading runs a stored procedure through Dapper with the user's language and a mandator setting,
 * then turns each row into a tile with an image URL, a formatted date range and an info link. The
 * booking check and the two statistics methods build SqlParameter lists for DbAccess. The methods
 * share no state, and each database method uses its own connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Veldabex.DataAccess;
using System;
using System.Data;
using WELRODOR.Utils;
using Dapper;

using BL = Veldabex.BizObjects;
using System.Web;
using Veldabex.Core.Enums;
using System.Runtime.InteropServices;
using Veldabex.Web.ViewModel.ListEntries;
using Veldabex.BizObjects.Linker;

namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
        public static List<TrainingFeedbackTileEntry> GetTrainingFeedbackItemTileEntries(int userId, Guid mandatorId, int recordsPerPage, Func<string, string> resourceString, string urlRoot, Uri requestUrl)
        {
            var mandator = BOMandator.GetMandator(mandatorId);
            var user = BL.AppUser.Get(userId, false);

            // The procedure gets the user's language and the mandator's
            // TrainingsRequireParticipationForPoll flag, so the same user can get different tiles
            // when that mandator setting changes.
            var param = new DynamicParameters(new
            {
                user_id = userId,
                mandator_id = mandatorId,
                language_id = user.LanguageId,
                records_per_page = recordsPerPage,
                trainingsRequireParticipationForPoll = mandator.TrainingsRequireParticipationForPoll
            });
            
            param.Add("@recordsInDatabase", null, dbType: System.Data.DbType.Int32, direction: System.Data.ParameterDirection.Output);

            // Built once, outside the per-row lambda, so every tile uses the same date and time
            // formats and From/Till labels from the user's resources.
            WELRODOR.Utils.DateFormatting.DateRangeFormatOptions rangeFormatOptions = new WELRODOR.Utils.DateFormatting.DateRangeFormatOptions
            {
                DateFormat = user.ResourceString("ShortDateFormatString"),
                TimeFormat = user.ResourceString("TimeOnlyString"),
                ShortRangeFormatFromLabel = user.ResourceString("LearnerDesktop.ToggleControl.Text.RestrictedFrom"),
                ShortRangeFormatToLabel = user.ResourceString("LearnerDesktop.ToggleControl.Text.RestrictedTill"),
                ExcludeTimeForSeparateDays = true
            };

            using (var db = Veldabex.DataAccess.Database.CreateConnection())
            {
                db.Open();

                // ToList runs the projection for every row before the using block disposes the
                // connection, so callers get a finished list.
                return db.Query("sp_TileFeedbacks", param, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout, commandType: System.Data.CommandType.StoredProcedure).Select(x =>
                {
                    Guid id = x.id;
                    string trainingDate = string.Empty;

                    // Rows without an image file id get a null URL rather than a link to a missing
                    // file.
                    string fileUrl = (x.image_file_id != null) ? BOFiles.GetFileURL(typeof(BOFiles), urlRoot, x.image_file_id.ToString(), true) : null;


                    // Every tile is typed as a training, and the same value is cast to
                    // LinkedObjectType so the generated link points to the training info page.
                    ItemType type = ItemType.Training;
                    DateTime? startDate = CommonHelper.GetDate(x.startdate);
                    DateTime? endDate = CommonHelper.GetDate(x.enddate);

                    // Start and end come through CommonHelper.GetDate as nullable dates, so the
                    // formatter is also given ranges where one or both ends are missing.
                    trainingDate = WELRODOR.Utils.DateFormatting.DateRangeFormatter.FormatDateRange(startDate, endDate, rangeFormatOptions);

                    var linkGenerator = LinkerFactory.CreateGenerator(new LinkSpecification
                    {
                        LinkedObjectId = id,
                        LinkedObjectType = (LinkedObjectType)type,
                        LinkType = ItemLinkType.Info
                    },
                    user.Mandator,
                    user,
                    requestUrl,
                    urlRoot,
                    false,
                    null
                    );

                    return new TrainingFeedbackTileEntry(
                        id,
                        type,
                        fileUrl,
                        x.titleForLearner.ToString(),
                        trainingDate,
                        linkGenerator.GenerateLink()
                    );
                }).ToList();
            }
        }

        /// <summary>
        /// Returns true for any non-zero result from the function, so a count of 2 counts as booked
        /// just as a count of 1 does.
        /// </summary>
        public static bool IsUserBookedOnTrainingTitle(Guid mandator_id, Guid trainingTitle_id, int user_id)
        {
            var isBooked = false;

            using (var dbAccess = new DbAccess())
            {
               var count =  dbAccess.Execute("fn_IsUserBookedOnTrainingTitle", new List<SqlParameter>() { new SqlParameter("@mandator_id", mandator_id),
                                                                                                            new SqlParameter("@trainingTitle_id", trainingTitle_id),
                                                                                                            new SqlParameter("@user_id", user_id) });

                if (count != 0) isBooked = true;
            }
            
            return isBooked;
        }
       
        /// <summary>
        /// Matches by substring: the organizer GUID is turned into upper-case text and looked for
        /// in each org unit path, so a path holding the same GUID in lower case does not match; an
        /// empty path list returns false.
        /// </summary>
        public static bool IsUserOrganizer(List<string> userOrgUnitPaths, Guid trainingOrganizerId)
        {
            var strOrganizerID = trainingOrganizerId.ToString().ToUpper();
            return userOrgUnitPaths.Any(ou => ou.Contains(strOrganizerID));
        }

        /// <summary>
        /// Start and end dates are added only when they have a value, so an unset date is left out
        /// of the call instead of being passed as null. The org unit and target group lists go
        /// through DbUtil.Param, and only the first result table is returned; finally closes the
        /// connection even when the query throws.
        /// </summary>
        public static DataTable GetTrainingTitleFeedbackStats(Guid mandatorId, Guid trainingTitleId, List<Guid> orgUnitIds, List<int> targetGroupIds, DateTime? startDate, DateTime? endDate)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@mandatorId", mandatorId));
            parameterList.Add(new SqlParameter("@trainingTitleId", trainingTitleId));
            if (startDate.HasValue) { parameterList.Add(new SqlParameter("@startDate", startDate)); }
            if (endDate.HasValue) { parameterList.Add(new SqlParameter("@endDate", endDate)); }
            parameterList.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            parameterList.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetTrainingTitleFeedbackStats", parameterList).Tables[0];
            }
            finally { dbAccess.CloseConnection(); }
        }

        /// <summary>
        /// Same parameter handling as the title statistics, but it filters on a single training
        /// event id and calls the event statistics procedure.
        /// </summary>
        public static DataTable GetTrainingEventFeedbackStats(Guid mandatorId, Guid trainingEventId, List<Guid> orgUnitIds, List<int> targetGroupIds, DateTime? startDate, DateTime? endDate)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@mandatorId", mandatorId));
            parameterList.Add(new SqlParameter("@trainingEventId", trainingEventId));
            if (startDate.HasValue) { parameterList.Add(new SqlParameter("@startDate", startDate)); }
            if (endDate.HasValue) { parameterList.Add(new SqlParameter("@endDate", endDate)); }
            parameterList.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            parameterList.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetTrainingEventFeedbackStats", parameterList).Tables[0];
            }
            finally { dbAccess.CloseConnection(); }
        }
    }
}
