/*
 * Static data-access helpers for training titles and training events. Most methods build a list of
 * SqlParameter values, run one stored procedure through DbAccess, and close the connection in a
 * finally or using block. They then return the first table, the first row, a flag derived from the
 * procedure's result, or null. The list methods leave out or null any filter that is unset or
 * empty, and pass the caller's allRows in and back out as the total row count. Copy also calls
 * BOSearch for the source id. ArchiveTrainingTitle uses Dapper on its own connection and returns a
 * Result. DuplicateVirtualTrainingEventProperties loads the duplicated event, clears its links,
 * removes its trainers, books its virtual data and then saves it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;

using Veldabex.DataAccess;
using Veldabex.BizObjects.DRO;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Core.Configuration;
using log4net;
using log4net.Config;
using Dapper;
using Veldabex.Core.Interfaces;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects
{
    // ReSharper disable once ClassCanBeSealed.Global
    public partial class BOTraining
	{
        /// <summary>
        /// Returns true when nothing is attempted: a null source, a non-virtual source, or no
        /// duplicate id all fall through to the initial true. Only a rejected booking makes the
        /// result false.
        /// </summary>
        public static bool DuplicateVirtualTrainingEventProperties(AppUser currentUser,
            TrainingEventModel sourceTrainingEvent, Guid? duplicatedTrainingEventCall)
	    {
            bool moveSuccessful = true;
            if (sourceTrainingEvent != null && sourceTrainingEvent.IsVirtual && duplicatedTrainingEventCall.HasValue)
	        {
	            bool success = true;

                // The source is replaced by a fresh model for the duplicate's id. Every later step
                // works on the duplicated event that InitPageData loads, and the passed source
                // only decides whether the block runs.
                sourceTrainingEvent =
                    new TrainingEventModel {Id = duplicatedTrainingEventCall.Value};
                sourceTrainingEvent.InitPageData(currentUser);
                // Group, activity, virtual session code and, below, each annotation's node id are
                // cleared before booking. The saved duplicate therefore keeps none of these loaded
                // values.
                sourceTrainingEvent.GroupId = null;
				sourceTrainingEvent.ActivityId = null;
				sourceTrainingEvent.VirtualSessionCode = null;

                foreach (var annotation in sourceTrainingEvent.Annotations)
	            {
	                annotation.NodeId = null;
	            }

                // Trainers are removed in the database before the booking is tried, so they stay
                // removed even when the booking fails below.
                BOTrainers.RemoveTrainersFromTrainingEvent(duplicatedTrainingEventCall.Value);

                Result bookingResult;
	            // StartDate.Value needs a start date to be set. A start that is already past
	            // produces a failed result with a localized message, and SaveVirtualTrainingData
	            // is not called.
	            if (sourceTrainingEvent.StartDate.Value < DateTime.Now)
	            {
                    bookingResult = Result.Fail<bool>(false, currentUser.ResourceString("AdminTool.VirtualClassroom.Error.BookingInThePast"));
	            }
                else
                {
                    bookingResult = sourceTrainingEvent.SaveVirtualTrainingData(currentUser, true);
                }

	            // Booking counts as accepted unless the result is a failure, and a successful
	            // result carrying a warning is accepted explicitly. For example, Success with a
	            // warning keeps success true, while Fail turns it false.
	            success &= !bookingResult.Failure || (bookingResult.Success && !string.IsNullOrEmpty(bookingResult.Warning));

                if (success)
                {
                    // The model is saved only after an accepted booking. On rejection nothing more
                    // is saved and the method returns false.
                    sourceTrainingEvent.Save(currentUser);                    
                }
                else
                {
                    moveSuccessful = false;
                }
            }
            return moveSuccessful;
        }

        /// <summary>
        /// Builds a tag template from the mandator's TrainingAutoTagPattern. {year} becomes the
        /// start date's year, or the current year when there is no start date. {trainingTitle}
        /// becomes titleTag, and {counter} becomes a percent sign. For example, the pattern
        /// "{trainingTitle}-{counter}" with titleTag "Safety" gives "Safety-%". A null titleTag
        /// removes the placeholder, and without a pattern the result is null.
        /// </summary>
        public static string GetTagTemplateForTrainings(AppUser currentUser, DateTime? startDate, string titleTag)
        {
            if (!string.IsNullOrEmpty(currentUser.Mandator.TrainingAutoTagPattern))
            {
                return currentUser.Mandator.TrainingAutoTagPattern
                    .Replace("{year}", startDate.HasValue ? startDate.Value.Year.ToString() : DateTime.Now.Year.ToString())
                    .Replace("{trainingTitle}", titleTag)
                    .Replace("{counter}", "%");
            }

            return null;
        }

        /// <summary>
        /// Copies a training title through sp_CopyTrainingTitle and returns the value
        /// DbAccess.Execute gives for that call. The templates and the four default rights are
        /// always sent, and the booleans are sent as 1 or 0.
        /// </summary>
        public static int Copy(Guid id, string template4Title, string template4TitleForLearners, string template4Events,
            int? user, bool copyWithTrainings,
            Right defaultTitleGlobalRight, Right defaultTitleOrgUnitsRight,
            Right defaultEventGlobalRight, Right defaultEventOrgUnitsRight, string template4tag = null, bool shouldInherit = false)
        {
            var db = new DbAccess();

            var prms = new List<SqlParameter>()
            {
                new SqlParameter("@id", id),
                new SqlParameter("@template4Title", template4Title),
                new SqlParameter("@template4TitleForLearners", template4TitleForLearners),
                new SqlParameter("@template4EventsTitle", template4Events),
                new SqlParameter("@copyWithTrainings", copyWithTrainings ? 1 : 0),
                new SqlParameter("@defaultTitleGlobalRight", defaultTitleGlobalRight),
                new SqlParameter("@defaultTitleOrgUnitsRight", defaultTitleOrgUnitsRight),
                new SqlParameter("@defaultEventGlobalRight", defaultEventGlobalRight),
                new SqlParameter("@defaultEventOrgUnitsRight", defaultEventOrgUnitsRight),
                new SqlParameter("@shouldInherit", shouldInherit ? 1 : 0)
            };
                
            // The tag template and the user id are added only when given, so otherwise the
            // procedure runs without those parameters.
            if (!String.IsNullOrEmpty(template4tag))
            {
                prms.Add(new SqlParameter("@template4tag", template4tag));
            }

            if (user != null)
            {
                prms.Add(new SqlParameter("@current_user_id", user.Value));
            }

            try
            {
                return db.Execute("sp_CopyTrainingTitle", prms);
            }
            finally
            {
                // This runs whether or not the procedure throws. It closes the connection first
                // and then calls BOSearch.DeleteSearchResultsPhysical for the source id, not for
                // the new copy.
                db.CloseConnection();
                BOSearch.DeleteSearchResultsPhysical(id);
            }
        }

        /// <summary>
        /// Can user archive the TrainingTitle with the passed Id?
        /// </summary>
        public static bool CanArchiveTrainingTitle(Guid? Id)
        {
            // A null id short-circuits to false without any database call.
            if (!Id.HasValue)
            {
                return false;
            }

            var prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@trainingTitle_Id", Id.Value));

            using (var db = new DbAccess())
            {
                // Archiving is allowed when the procedure's result is positive.
                return db.Execute("sp_CanArchiveTrainingTitle", prms) > 0;
            }
        }

        /// <summary>
        /// Can user delete the TrainingTitle with the passed Id?
        /// </summary>
        public static bool CanDeleteTrainingTitle(Guid? Id)
        {
            if (!Id.HasValue)
            {
                return false;
            }

            var prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@trainingTitle_Id", Id.Value));

            using (var db = new DbAccess())
            {
                // This reads the result the opposite way from the archive check: deleting is
                // allowed only when the result is exactly zero, so any positive value blocks it.
                return db.Execute("sp_CanDeleteTrainingTitle", prms) == 0;
            }
        }

        /// <summary>
        /// Can user change the title global right of the TrainingTitle
        /// If the original global right is none or unknown, the change is always allowed
        /// </summary>
        public static bool CanChangeTrainingTitleGlobalRight(Guid? Id, Right? originalGlobalRight)
        {
            // The database is asked only when both an id and an original right other than none are
            // given. In every other case the change is allowed.
            if (Id.HasValue &&
                originalGlobalRight.HasValue &&
                originalGlobalRight != Right.none)
            {
                var prms = new List<SqlParameter>
                {
                    new SqlParameter("@trainingTitle_Id", Id.Value)
                };

                using (var db = new DbAccess())
                {
                    // Only a result of exactly 1 allows the change.
                    return db.Execute("sp_CanChangeTrainingTitleGlobalRight", prms) == 1;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs sp_ArchiveTrainingTitle through Dapper on a new connection, with id and set as
        /// named parameters and the shared command timeout. The scalar string it returns becomes
        /// the Ok value, and set defaults to true.
        /// </summary>
        public static Result<string> ArchiveTrainingTitle(Guid id, bool set = true)
        {
            const string cmd = "sp_ArchiveTrainingTitle";

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    return Result.Ok(conn.ExecuteScalar<string>(cmd, new { id, set }, 
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure));
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught. It is logged together with the exception and
                    // turned into a failed result with a fixed message, while any other exception
                    // propagates.
                    var failMsg = $"SQL Exception occurred when executing '{cmd}'";
                    log.Error(failMsg, ex);
                    return Result.Fail<string>(failMsg);
                }
            }
        }
        
        /// <summary>
        /// Short form for title lists without organisation, target-group, date, trainer or
        /// participation filters. It forwards null or false for those, true for
        /// isAuthorizedForAllTgsContent, and its non-nullable mandatorId.
        /// </summary>
        public static DataTable SelectTitles(AppUser appUser, Guid mandatorId,
            bool multiMandator, string filter,
            WorkflowType? filterWorkflow, string filterDepartment, string filterTag,
            Guid? moduleId, bool? onlyArchived, SortSpecForTitles sortOrder, int? pageSize, int firstRowIndex, ref int allRows)
        {
            return SelectTitles(appUser, mandatorId, multiMandator, filter,
                filterWorkflow, filterDepartment, filterTag, null,
                false, null, true,
                null, null,
                moduleId,
                null, null, null, null,
                onlyArchived, sortOrder, pageSize,
                firstRowIndex, ref allRows);
        }

        /// <summary>
        /// Fills sp_GetTrainingTitles and returns its first table, or null when no table comes
        /// back. An empty first table is returned as it is. allRows is sent in and overwritten with
        /// the procedure's total row count.
        /// </summary>
        public static DataTable SelectTitles(AppUser appUser, Guid? mandatorId,
            bool multiMandator, string filter,
            WorkflowType? filterWorkflow, string filterDepartment, string filterTag,
            List<Guid> orgUnitIds, bool includeOnlyOULeafManagers,
            List<int> targetGroupIds, bool isAuthorizedForAllTgsContent,
            DateTime? eventsFromDate, DateTime? eventsUntilDate,
            Guid? moduleId, Guid? trainerId, bool? withUsersOnly, bool? withParticipatedUsersOnly,
            bool? withFeedbackOnly,
            bool? onlyArchived, SortSpecForTitles sortOrder, int? pageSize,
            int firstRowIndex, ref int allRows)
        {
            if (appUser == null)
            {
                throw new ArgumentNullException(nameof(appUser));
            }

            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            // A null or empty mandator id leaves @mandator_id out entirely.
            if (mandatorId != null && mandatorId != Guid.Empty)
            {
                prms.Add(new SqlParameter("@mandator_id", mandatorId));
            }

            prms.Add(new SqlParameter("@multiMandator", Convert.ToInt32(multiMandator ? 1 : 0)));
            // Empty strings are sent as null, here and for the department and tag filters below.
            prms.Add(new SqlParameter("@filter", string.IsNullOrEmpty(filter) ? null : filter));

            if (filterWorkflow != null)
            {
                prms.Add(new SqlParameter("@filterWorkflow", (int)filterWorkflow.Value));
            }

            prms.Add(new SqlParameter("@filterDepartment", string.IsNullOrEmpty(filterDepartment) ? null : filterDepartment));
            prms.Add(new SqlParameter("@tagFilter", string.IsNullOrEmpty(filterTag) ? null : filterTag));
            prms.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            prms.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));

            // From here on, nullable filters are added only when they are set, and booleans are
            // converted to 1 or 0.
            if (eventsFromDate != null)
            {
                prms.Add(new SqlParameter("@eventsFromDate", eventsFromDate.Value));
            }

            if (eventsUntilDate != null)
            {
                prms.Add(new SqlParameter("@eventsUntilDate", eventsUntilDate.Value));
            }

            if (moduleId != null)
            {
                prms.Add(new SqlParameter("@module_id", moduleId.Value));
            }

            if (trainerId != null)
            {
                prms.Add(new SqlParameter("@trainer_id", trainerId.Value));
            }

            if (withUsersOnly != null)
            {
                prms.Add(new SqlParameter("@withUsersOnly", Convert.ToInt32(withUsersOnly.Value ? 1 : 0)));
            }

            if (withParticipatedUsersOnly != null)
            {
                prms.Add(new SqlParameter("@withParticipatedUsersOnly",
                    Convert.ToInt32(withParticipatedUsersOnly.Value ? 1 : 0)));
            }

            if (withFeedbackOnly != null)
            {
                prms.Add(new SqlParameter("@withFeedbackOnly",
                    Convert.ToInt32(withFeedbackOnly.Value ? 1 : 0)));
            }

            if (onlyArchived != null)
            {
                prms.Add(new SqlParameter("@onlyArchived", onlyArchived.Value ? 1 : 0));
            }

            prms.Add(new SqlParameter("@sortOrder", (int)sortOrder));

            // A missing page size or -1 leaves @recordsPerPage out, so pageSize -1 sends only the
            // cursor position.
            if (pageSize != null && pageSize != -1)
            {
                prms.Add(new SqlParameter("@recordsPerPage", pageSize.Value));
            }

            prms.Add(new SqlParameter("@cursorPos", firstRowIndex));
            prms.Add(new SqlParameter("@currentUserId", appUser.UserId));
            // Boolean.GetHashCode returns 1 for true and 0 for false, so the full-item right is
            // sent as 1 or 0.
            prms.Add(new SqlParameter("@hasFullItemRight",
                appUser.HasFunction(Function.FcnIsAuthorizedForAllItems).GetHashCode()));
            prms.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            prms.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));

            // InputOutput direction: the caller's allRows goes in, and after the call the output
            // value is parsed back into allRows before the table is returned.
            SqlParameter recordInDb = new SqlParameter("@recordsInDatabase", allRows);
            recordInDb.Direction = ParameterDirection.InputOutput;
            prms.Add(recordInDb);

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingTitles", prms);
                allRows = Int32.Parse(recordInDb.Value.ToString());

                return (ds == null || ds.Tables == null || ds.Tables.Count == 0) ? null : ds.Tables[0];
            }
            finally
            {
                // Runs on success and on exception, so the connection is closed either way.
                db.CloseConnection();
            }
        }
        
        public static DataTable SelectTitlesFast(AppUser appUser, Guid mandatorId,
            bool multiMandator, Guid? id, string filter,
            ref int allRows, int? archiveFilter = null, TrainingTitlesSelectionType hasEvents = TrainingTitlesSelectionType.All)
        {
            if (appUser == null)
            {
                throw new ArgumentNullException(nameof(appUser));
            }

            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();

            if (mandatorId != Guid.Empty)
            {
                prms.Add(new SqlParameter("@mandator_id", mandatorId));
            }

            prms.Add(new SqlParameter("@multiMandator", Convert.ToInt32(multiMandator ? 1 : 0)));
            prms.Add(new SqlParameter("@id", id));
            prms.Add(new SqlParameter("@filter", string.IsNullOrEmpty(filter) ? null : filter));

            prms.Add(new SqlParameter("@currentUserId", appUser.UserId));
            prms.Add(new SqlParameter("@hasFullItemRight",
                appUser.HasFunction(Function.FcnIsAuthorizedForAllItems).GetHashCode()));
            prms.Add(new SqlParameter("@hasEvents", hasEvents.GetHashCode()));

            if (archiveFilter != null)
            {
                // Only 0 or 1 is sent as @archivedFilter. Any other value, such as 2, is dropped,
                // and the procedure runs as if no archive filter was given.
                if (archiveFilter.Value == 0 || archiveFilter.Value == 1)
                {
                    prms.Add(new SqlParameter("@archivedFilter", archiveFilter));
                }
            }

            SqlParameter recordInDb = new SqlParameter("@recordsInDatabase", allRows);
            recordInDb.Direction = ParameterDirection.InputOutput;
            prms.Add(recordInDb);

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingTitlesFast", prms);
                allRows = Int32.Parse(recordInDb.Value.ToString());

                return (ds == null || ds.Tables == null || ds.Tables.Count == 0) ? null : ds.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the first row of SelectTitleAsDataTable, or null when that returns null or no
        /// rows.
        /// </summary>
        public static DataRow SelectTitle(Guid id, int? version = null)
        {
            DataTable dt = SelectTitleAsDataTable(id, version);
            return dt == null || dt.Rows.Count == 0 ? null : dt.Rows[0];
        }
        public static DataTable SelectTitleAsDataTable(Guid id, int? version = null)
        {
            // Guid.Empty returns null without a database call.
            if (id == Guid.Empty)
            {
                return null;
            }

            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@id", id));
            // A null or negative version is left out, so -1 requests no specific version.
            if (version != null && version > -1)
            {
                prms.Add(new SqlParameter("@version", version.Value));
            }

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingTitle", prms);
                // Unlike the list methods, an empty first table is also mapped to null, so callers
                // get null both for no table and for no row.
                return (ds == null || ds.Tables == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) ? null : ds.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }
        
        /// <summary>
        /// Returns the first row that sp_GetTrainingTitleInfo gives for the training id, or null
        /// when there is no table or no row.
        /// </summary>
        public static DataRow SelectTitleInfo(Guid trainingId)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@trainingId", trainingId));

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingTitleInfo", prms);
                return (ds == null || ds.Tables == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) ? null : ds.Tables[0].Rows[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// The user id and full-item right are typed explicitly as Int and Bit. Unlike the other
        /// selects, the first table is indexed directly, without checking for a null data set or
        /// for missing tables.
        /// </summary>
        public static DataTable SelectTitlesByTest(Guid testId, IAppUser currentUser)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>
                                          {
                                              new SqlParameter("@test_id", testId),
                                              new SqlParameter("@currentUser_id", SqlDbType.Int) { Value = currentUser.UserId }, 
                                              new SqlParameter("@hasFullItemRight", SqlDbType.Bit) { Value = currentUser.HasFunction(Function.FcnIsAuthorizedForAllItems) }
                                          };
            try
            {
                return db.GetDataSetRows("sp_GetTrainingTitlesByTest", prms).Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        public static DataRow GetTrainingTitleInfo(int userId, Guid item_id, int? version)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@user_id", userId));
            prms.Add(new SqlParameter("@item_id", item_id));
            if (version.HasValue)
            {
                prms.Add(new SqlParameter("@mainVersion", version.Value));
            }

            try
            {
                var ds = db.GetDataSetRows("sp_GetItemInfoTrainingTitle", prms);
                return (ds == null || ds.Tables == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) ? null : ds.Tables[0].Rows[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }
        /// <summary>
        /// Single-mandator shortcut: multiMandator is fixed to false.
        /// </summary>
        public static DataTable SelectFeedbackPolls(Guid? mandatorId, int testMode)
        {
            return SelectFeedbackPolls(mandatorId, false, testMode);
        }

        public static DataTable SelectFeedbackPolls(Guid? mandatorId, bool multiMandator, int testMode)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> prms = new List<SqlParameter>();
            prms.Add(new SqlParameter("@mandatorId", mandatorId));
            prms.Add(new SqlParameter("@multiMandator", Convert.ToInt32(multiMandator ? 1 : 0)));
            prms.Add(new SqlParameter("@testMode", testMode));

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingTitleFeedbackPolls", prms);
                return (ds == null || ds.Tables == null || ds.Tables.Count == 0) ? null : ds.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Loads the training types and drops the WH type unless the user has
        /// FcnAuthoringAtOtherChannels. It then replaces names with translations where these exist
        /// and returns a new table sorted by a computed order column.
        /// </summary>
        public static DataTable SelectTypes(AppUser appUser)
        {
            var agent = new
            {
                appUser
            };

            DbAccess db = new DbAccess();

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingTypes", new List<SqlParameter>());

                if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
                {
                    return null;
                }
                else
                {
                    // The user check is the same for every row: when the user has the function, no
                    // row matches, and otherwise every WH row matches. ToList materialises the
                    // matches first, so rows are not deleted while the query is still enumerating
                    // the table.
                    foreach (DataRow row in (from row in ds.Tables[0].AsEnumerable()
                                             where !agent.appUser.HasFunction(Function.FcnAuthoringAtOtherChannels)
                                                   && (int)row["id"] == (int)WorkflowType.WH
                                             select row).ToList())
                    {
                        row.Delete();
                    }
                    // AcceptChanges removes the rows marked as deleted. The loop below then
                    // touches no deleted row, whose values could not be read.
                    ds.Tables[0].AcceptChanges();

                    // The order column is added after the removal and is filled for every
                    // remaining row in the loop.
                    ds.Tables[0].Columns.Add("order", typeof(int));

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        var key = $"AdminTool.Inhalt.Trainings.AdminTrainingTitles.Type.{row["id"]}";

                        var translation = agent.appUser.ResourceString(key);

                        // A translation is used only when it is non-empty and does not contain the
                        // key prefix. A returned key is treated as a missing translation, so the
                        // stored name stays.
                        if (!string.IsNullOrEmpty(translation) && !translation.Contains("AdminTool.Inhalt.Trainings.AdminTrainingTitles.Type"))
                        {
                            row["name"] = translation;
                        }

                        // VC sorts first, then ASA, then ILT, and every other type uses its id as
                        // its order value. For example, VC, ASA, ILT and a type with id 7 get the
                        // orders 1, 2, 3 and 7.
                        switch ((WorkflowType)row["id"])
                        {
                            case WorkflowType.ASA:
                                row["order"] = 2;
                                break;
                            case WorkflowType.ILT:
                                row["order"] = 3;
                                break;
                            case WorkflowType.VC:
                                row["order"] = 1;
                                break;
                            default:
                                row["order"] = row["id"];
                                break;
                        }
                    }
                    // DefaultView.ToTable builds a new table in sorted order, while the loaded
                    // table keeps its load order.
                    ds.Tables[0].DefaultView.Sort = "order";
                    return ds.Tables[0].DefaultView.ToTable();
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Event list through sp_GetTrainingEventsSimple. Year, type, title and trainer ids are
        /// always sent, null included. Mandator, workflow, dates and the nullable only- flags are
        /// added only when they are set.
        /// </summary>
        public static DataTable SelectEventsSimple(Guid? mandator_id, bool multiMandator, int current_user_id, 
            WorkflowType? workflow, int? year, int? trainingType_id, 
            Guid? trainingTitle_id, Guid? trainer_id,
            List<Guid> orgUnitIds, bool includeOnlyOULeafManagers,
            List<int> targetGroupIds, bool isAuthorizedForAllTgsContent,
            bool onlyWithUserFeedback, bool onlyWithParticipatedUsers, bool onlyWithTest,
            bool? onlyPublished, bool? onlyArchived, bool? onlyClosed, bool? onlyMicroTrainings,
            DateTime? fromDate, DateTime? untilDate)
        {
            var db = new DbAccess();

            List<SqlParameter> prms = new List<SqlParameter>();

            if (mandator_id.HasValue)
            {
                prms.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }

            prms.Add(new SqlParameter("@multiMandator", Convert.ToInt32(multiMandator ? 1 : 0)));
            prms.Add(new SqlParameter("@current_user_id", current_user_id));

            // A negative workflow value is treated like having no workflow filter.
            if (workflow != null &&
                (int)workflow >= 0)
            {
                prms.Add(new SqlParameter("@workflow", (int)workflow));
            }

            prms.Add(new SqlParameter("@year", year));
            prms.Add(new SqlParameter("@trainingType_id", trainingType_id));
            prms.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            prms.Add(new SqlParameter("@trainer_id", trainer_id));
            prms.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            prms.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            prms.Add(new SqlParameter("@isAuthorizedForAllTgsContent",
                isAuthorizedForAllTgsContent));
            // The non-nullable only- flags are always sent, as 1 or 0.
            prms.Add(new SqlParameter("@onlyWithParticipatedUsers", Convert.ToInt32(onlyWithParticipatedUsers ? 1 : 0)));
            prms.Add(new SqlParameter("@onlyWithUserFeedback", Convert.ToInt32(onlyWithUserFeedback ? 1 : 0)));
            prms.Add(new SqlParameter("@onlyWithTest", Convert.ToInt32(onlyWithTest ? 1 : 0)));

            if (fromDate.HasValue)
            {
                prms.Add(new SqlParameter("@fromDate", fromDate.Value));
            }

            if (untilDate.HasValue)
            {
                prms.Add(new SqlParameter("@untilDate", untilDate.Value));
            }

            if (onlyPublished.HasValue)
            {
                prms.Add(new SqlParameter("@onlyPublished", (onlyPublished.Value ? 1 : 0)));
            }

            if (onlyArchived.HasValue)
            {
                prms.Add(new SqlParameter("@onlyArchived", (onlyArchived.Value ? 1 : 0)));
            }

            if (onlyClosed.HasValue)
            {
                prms.Add(new SqlParameter("@onlyClosed", (onlyClosed.Value ? 1 : 0)));
            }

            if (onlyMicroTrainings.HasValue)
            {
                prms.Add(new SqlParameter("@onlyMicroTrainings", (onlyMicroTrainings.Value ? 1 : 0)));
            }

            prms.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingEventsSimple", prms);
                return (ds == null || ds.Tables == null || ds.Tables.Count == 0) ? null : ds.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Loads the event filter values for the user and mandator and wraps the whole data set in
        /// a QueryResult. The DbAccess is disposed as soon as the wrapper is built.
        /// </summary>
        public static QueryResult<TrainingEventFilterMapping> GetAllTrainingEventFiltersDTO(AppUser user,
            Guid? mandator_id, bool multiMandator)
        {
            QueryResult<TrainingEventFilterMapping> res = null;
            List<SqlParameter> prms = new List<SqlParameter>();

            if (mandator_id.HasValue)
            {
                prms.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }

            prms.Add(new SqlParameter("@multiMandator", Convert.ToInt32(multiMandator ? 1 : 0)));
            prms.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = user.UserId });

            using (var db = new DbAccess())
            {
                res = new QueryResult<TrainingEventFilterMapping>(db.GetDataSetRows("sp_GetTrainingEventFilters", prms));
            }

            return res;
        }
    }
}
