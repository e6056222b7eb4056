/*
 * Wraps stored procedures and one scalar function that read and change what is linked to training
 * titles and events: user counts, location media overbooking, reserved-user notifications, main
 * focuses, dependencies, subjects, free waitlist seats and training info. Each method builds its
 * own SqlParameter list, opens a fresh DbAccess and releases it in a finally block or a using
 * block, so no connection or state is shared between calls. Lookups mostly hand back the first
 * result table, or null when there is none, while writes report success as a return code of 0. The
 * last two methods convert between overnight host dates and the OvernightOption enum in both
 * directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;
using Veldabex.Utils;
using System.Linq;

namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
		#region PUBLIC INTERFACE

		#region HELPERS

		/// <summary>
		/// Returns the first table of sp_GetUserCountForTrainingTitle. The two id lists go through
		/// DbUtil.Param as one parameter each, and the date bounds are added only when they have a
		/// value.
		/// </summary>
		public static DataTable GetUserCountForTrainingTitle(
			int currentUserId,
            Guid trainingTitle_id,
            List<Guid> orgUnitIds,
            bool includeOnlyOULeafManagers,
            List<int> targetGroupIds,
            DateTime? eventsFromDate,
            DateTime? eventsUntilDate
			)
		{
            // The connection is closed in the finally block rather than by a using statement, so
            // CloseConnection still runs when the procedure call throws.
            var DbAccess = new DbAccess();
			var parameters = new List<SqlParameter>();

			parameters.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserId });
			parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            parameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            parameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));

            if (eventsFromDate != null)
            {
                parameters.Add(new SqlParameter("@eventsFromDate", eventsFromDate.Value));
            }

            if (eventsUntilDate != null)
            {
                parameters.Add(new SqlParameter("@eventsUntilDate", eventsUntilDate.Value));
            }

            // The includeOnlyOULeafManagers flag is sent under the procedure's own name,
            // @childManagersOnly, so the two names must stay paired when either side changes.
            parameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
			try
			{
                return DbAccess.GetDataSetRows("sp_GetUserCountForTrainingTitle", parameters).Tables[0];
            }
			finally
			{
                DbAccess.CloseConnection();
			}
		}

        public static DataTable CheckTrainingLocationMediaOverbooking(
            Guid location_id,
            DateTime startDate,
            DateTime endDate,
            Guid? training_id)
        {
            var DbAccess = new DbAccess();
            var parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@location_id", location_id));
            parameters.Add(new SqlParameter("@startDate", startDate));
            parameters.Add(new SqlParameter("@endDate", endDate));
            if (training_id != null)
                parameters.Add(new SqlParameter("@training_id", training_id.Value));

            try
            {
                DataSet ds = null;
                ds = DbAccess.GetDataSetRows("sp_CheckLocationMediaOverbooking", parameters);
                if (ds != null && ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            finally
            {
                DbAccess.CloseConnection();
            }

            // Reached only when the guarded return did not run, which happens after the finally
            // block has already closed the connection.
            return null;
        }


        /// <summary>
        /// Passes all title ids as a single parameter built by DbUtil.Param and returns the first
        /// result table without checking the table count.
        /// </summary>
        public static DataTable GetUsersForTrainingTitleReservedUserNotifications(List<Guid> trainingTitle_ids)
        {
            var DbAccess = new DbAccess();
            var parameters = new List<SqlParameter>();
            parameters.Add(DbUtil.Param("@trainingTitle_ids", trainingTitle_ids));

            try
            {
                return DbAccess.GetDataSetRows("sp_GetUsersForTrainingTitleReservedUserNotifications", parameters).Tables[0];
            }
            finally
            {
                DbAccess.CloseConnection();
            }
        }

        #endregion HELPERS


        #region MAIN FOCUS MANAGEMENT
        /// <summary>
        /// Returns true only when Execute yields 0. Any other return code becomes false instead of
        /// an exception, unlike UpdateTrainingTitleSubjects, which throws.
        /// </summary>
        public static bool ApplyMainFocusesToTrainingTitle(Guid trainingTitle_id, List<Guid> mainFocus_ids)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            parameters.Add(DbUtil.Param("@mainFocus_ids", mainFocus_ids));

            using (DbAccess DbAccess = new DbAccess())
            {
                return DbAccess.Execute("sp_ApplyMainFocusesToTrainingTitle", parameters) == 0;
            }

        }

        /// <summary>
        /// Mirrors ApplyMainFocusesToTrainingTitle with the removal procedure: the same parameters,
        /// and only a return code of 0 counts as success.
        /// </summary>
        public static bool RemoveMainFocusesFromTrainingTitle(Guid trainingTitle_id, List<Guid> mainFocus_ids)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            parameters.Add(DbUtil.Param("@mainFocus_ids", mainFocus_ids));

            using (DbAccess DbAccess = new DbAccess())
            {
                return DbAccess.Execute("sp_RemoveMainFocusesFromTrainingTitle", parameters) == 0;
            }

        }

        /// <summary>
        /// Returns null when the procedure produces no table, so callers must check for null before
        /// reading rows.
        /// </summary>
        public static DataTable GetTrainingTitleMainFocuses(Guid id)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@trainingTitle_id", id));

            using (DbAccess DbAccess = new DbAccess())
            {
                DataSet ds = DbAccess.GetDataSetRows("sp_GetTrainingTitleMainFocuses", parameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Takes only the title id and runs sp_UpdateTrainingTitleMainFocusesVersion. A return code
        /// of 0 maps to true and anything else to false.
        /// </summary>
        public static bool UpdateTrainingTitleMainFocuses(Guid trainingTitle_id)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));

            using (DbAccess DbAccess = new DbAccess())
            {
                return DbAccess.Execute("sp_UpdateTrainingTitleMainFocusesVersion", parameters) == 0;
            }

        }

        #endregion MAIN FOCUS MANAGEMENT

        #region DEPENDENCIES

        public static DataTable GetTrainingEventDependencies(Guid training_id, int? version)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@training_id", training_id));
            if (version != null)
            {
                parameters.Add(new SqlParameter("@version", version.Value));
            }
            using (DbAccess DbAccess = new DbAccess())
            {
                DataSet ds = DbAccess.GetDataSetRows("sp_GetTrainingEventDependencies", parameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            return null;
        }
        #endregion


        #region Subjects

        /// <summary>
        /// Gets the subjects assigned to the given training title.
        /// </summary>
        public static List<TrainingTitleRelation> GetSubjectsByTrainingTitle(Guid trainingTitleId, int? mainVersion = null)
        {
            // mainVersion is assigned straight to the parameter's Value, so when it is omitted the
            // Value is null rather than DBNull.Value.
            const string SpName = "sp_GetSubjectsByTrainingTitle";
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@trainingTitleId", SqlDbType.UniqueIdentifier) { Value = trainingTitleId },
                new SqlParameter("@mainVersion", SqlDbType.Int) { Value = mainVersion }
            };

            DataSet ds;
            int rv;
            using (DbAccess DbAccess = new DbAccess())
            {
                // This overload hands back the DataSet through the out argument and returns the
                // procedure's return value. Both are needed by ExtractDataRows below.
                rv = DbAccess.GetDataSetRows(out ds, SpName, parameters);
            }

            // A null result from ExtractDataRows is treated as failure and becomes a
            // DatabaseException carrying the procedure name and rv.
            var dataRows = DbUtil.ExtractDataRows(ds, rv);
            if (dataRows == null)
            {
                throw new DatabaseException(SpName, rv);
            }

            // Each row becomes a TrainingTitleRelation built from its Id and Title, with
            // Guid.Empty and null as the fallbacks given to GetColumnValue, and false as the third
            // argument for every row.
            return dataRows.Select(row =>
                new TrainingTitleRelation(
                    DbUtil.GetColumnValue(row, BOObjects.Columns.Id, Guid.Empty),
                    DbUtil.GetColumnValue(row, BOObjects.Columns.Title, (string)null),
                    false))
                .ToList();
        }

        public static void UpdateTrainingTitleSubjects(Guid trainingTitleId, List<Guid> subjectIds, out int? mainVersion)
        {
            const string SpName = "sp_UpdateTrainingTitleSubjects";
            // This output parameter is kept in its own variable so its Value can be read back
            // after Execute has run.
            var pNewMainVersion = new SqlParameter("@newMainVersion", SqlDbType.Int) { Direction = ParameterDirection.Output };
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@trainingTitleId", SqlDbType.UniqueIdentifier) { Value = trainingTitleId },
                DbUtil.Param("@subjectIds", subjectIds) ,
                pNewMainVersion
            };

            using (DbAccess DbAccess = new DbAccess())
            {
                int result = DbAccess.Execute(SpName, parameters);
                if (result != 0)
                {
                    throw new DatabaseException(SpName, result);
                }
                // A DBNull output becomes a null mainVersion. Otherwise the value is unboxed as
                // int, for example 7 gives 7.
                mainVersion = pNewMainVersion.Value != DBNull.Value ? (int?)pNewMainVersion.Value : null;
            }
        }

        #endregion

        #region FreeWaitlistSeats


        /// <summary>
        /// Calls the scalar function dbo.fn_GetTrainingFreeWaitlistSeats. A null mandator_id is
        /// passed through unchanged, and CommonHelper.GetInt is given 0 as the fallback for the
        /// result.
        /// </summary>
        public static int GetTrainingFreeWaitlistSeats(Guid? mandator_id, Guid training_id)
        {
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@training_id", training_id),
            };
            using (DbAccess DbAccess = new DbAccess())
            {
                var result = DbAccess.ExecuteScalarFunction("dbo.fn_GetTrainingFreeWaitlistSeats", parameters);
                return CommonHelper.GetInt(result, 0);
            }
        }

        #endregion

        #region COMPARERS

        /// <summary>
        /// Each comparer getter returns the same static instance on every call, so callers can
        /// reuse it across Distinct, Except or dictionary lookups.
        /// </summary>
        public static IEqualityComparer<TrainingEventModel> TrainingEventViewComparer
        {
            get
            {
                return TrainingEventViewComparerInstance;
            }
        }

        public static IEqualityComparer<TrainingEventModel.TrainingEventAgendaDay> TrainingEventDayViewComparer
        {
            get
            {
                return TrainingEventDayViewComparerInstance;
            }
        }

        public static IEqualityComparer<TrainingEventModel.TrainingEventAgendaEntry> TrainingEventAgendaViewComparer
        {
            get
            {
                return TrainingEventAgendaViewComparerInstance;
            }
        }

        public static IEqualityComparer<TrainingTitleModel> TrainingTitleViewComparer
        {
            get
            {
                return TrainingTitleViewComparerInstance;
            }
        }

        public static IEqualityComparer<TrainingEventMainFocusModel> TrainingMainFocusViewComparer
        {
			get
			{
				return TrainingMainFocusComparerInstance;
			}
		}

        #endregion

        #endregion

        /// <summary>
        /// Returns the first table of sp_GetMainFocusesAssigned2Trainings for one title, or null
        /// when the procedure produces no table.
        /// </summary>
        public static DataTable GetMainFocusesAssigned2Trainings(Guid trainingTitle_id)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));

            using (DbAccess DbAccess = new DbAccess())
            {
                DataSet ds = DbAccess.GetDataSetRows("sp_GetMainFocusesAssigned2Trainings", parameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Takes no parameters and calls the GetDataSetRows overload without a parameter list. It
        /// returns null when no table comes back.
        /// </summary>
        public static DataTable GetMainFocusesAssigned2TrainingTitles()
        {
            using (DbAccess DbAccess = new DbAccess())
            {
                DataSet ds = DbAccess.GetDataSetRows("sp_GetMainFocusesAssigned2TrainingTitles");
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a map from subject id to the TrainingEvents text of the first result table, or
        /// returns null when there is no table.
        /// </summary>
        public static Dictionary<Guid, string> GetSubjectsAssignedToTrainingTitleEvents(Guid trainingTitleId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@trainingTitleId", SqlDbType.UniqueIdentifier) { Value = trainingTitleId }
            };

            using (DbAccess DbAccess = new DbAccess())
            {
                DataSet ds = DbAccess.GetDataSetRows("sp_GetSubjectsAssignedToTrainingTitleEvents", parameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // ToDictionary throws ArgumentException when two rows share a SubjectId. That
                    // includes rows whose SubjectId falls back to Guid.Empty.
                    return (from row in ds.Tables[0].AsEnumerable()
                            select new
                            {
                                SubjectId = DbUtil.GetColumnValue<Guid>(row, Columns.SubjectId, Guid.Empty),
                                TrainingEvents = DbUtil.GetColumnValue<string>(row, Columns.TrainingEvents, null)
                            }).ToDictionary(x => x.SubjectId, x => x.TrainingEvents);
                }
            }

            return null;
        }

        /// <summary>
        /// trainingMainVersion and userId are assigned directly, so omitted values leave the
        /// parameter's Value null rather than DBNull.Value.
        /// </summary>
        public static DataRow GetTrainingInfo(Guid trainingId, int? trainingMainVersion = null, int? userId = null)
        {
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@trainingId", SqlDbType.UniqueIdentifier) { Value = trainingId },
                new SqlParameter("@trainingMainVersion", SqlDbType.Int) { Value = trainingMainVersion },
                new SqlParameter("@userId", SqlDbType.Int) { Value = userId }
            };

            using (DbAccess DbAccess = new DbAccess())
            {
                DataSet ds = DbAccess.GetDataSetRows("sp_GetItemInfoTraining", parameters);
                // Reads the first row of the first table without any checks, so an empty result
                // throws instead of returning null.
                DataRow dataRow = ds.Tables[0].Rows[0];
                return dataRow;
            }
        }

        /// <summary>
        /// Turns the chosen option into host-night dates through SetTrainingHostNightDates and
        /// returns true. Any exception is logged with its message only and gives false.
        /// </summary>
        public static bool SaveOvernightOption(Guid itemId, int userId, DateTime? startDate, DateTime? endDate, OvernightOption overnightOption)
        {
            try
            {
                switch (overnightOption)
                {
                    case OvernightOption.ViaDate:
                        // ViaDate stores the dates as given. For a training from the 10th to the
                        // 12th, the stored range is the 10th to the 12th.
                        SetTrainingHostNightDates(itemId, userId, null, true, startDate, endDate, Guid.Empty);
                        break;
                    case OvernightOption.DayBefore:
                        // DayBefore moves the start back one day, so the 10th to the 12th becomes
                        // the 9th to the 12th. A null startDate makes .Value throw, which the
                        // catch turns into false.
                        SetTrainingHostNightDates(itemId, userId, null, true, startDate.Value.AddDays(-1), endDate, Guid.Empty);
                        break;
                    case OvernightOption.FollowingDay:
                        // FollowingDay moves the end forward one day, so the 10th to the 12th
                        // becomes the 10th to the 13th. A null endDate throws and leads to false.
                        SetTrainingHostNightDates(itemId, userId, null, true, startDate, endDate.Value.AddDays(1), Guid.Empty);
                        break;
                    case OvernightOption.DayBeforeAndFollowingDay:
                        // Moves both ends: the 10th to the 12th becomes the 9th to the 13th. Both
                        // dates must be non-null here.
                        SetTrainingHostNightDates(itemId, userId, null, true, startDate.Value.AddDays(-1), endDate.Value.AddDays(1), Guid.Empty);
                        break;
                    case OvernightOption.NoOvernight:
                        // NoOvernight keeps a record with the overnight flag set to false and no
                        // dates, unlike the default branch.
                        SetTrainingHostNightDates(itemId, userId, null, false, null, null, Guid.Empty);
                        break;
                    default:
                        // Every other value, NotSpecified included, removes the host-night dates
                        // through RemoveTrainingHostNightDates instead of setting them.
                        RemoveTrainingHostNightDates(itemId, userId);
                        break;
                }
                return true;
            }
            catch (Exception exc)
            {
                log.Error("Error ocured while saving overnight information for user self training booking. " + exc.Message);
            }

            return false;
        }

        // Function to determine the overnight option value based on start, end, and required conditions
        public static OvernightOption? GetOvernightOptionValue(
            DateTime? start,
            DateTime? end,
            bool? isRequired,
            DateTime trainingStart,
            DateTime trainingEnd,
            List<OvernightOption> overnightOptions)
        {
            // Check if start, end and the required flag are set (not null)
            if (start.HasValue && end.HasValue && isRequired.HasValue)
            {
                // Check if night stay is required
                if (isRequired == true)
                {
                    // Scenario 1: Start and end dates match the training dates, and OverNightOption is ViaDate
                    if (start.Value.Date == trainingStart.Date && end.Value.Date == trainingEnd.Date && overnightOptions.Contains(OvernightOption.ViaDate))
                    {
                        // Only the date parts are compared, so a stored start of the 10th at 00:00
                        // matches a training starting on the 10th at 09:00. The branches are tried
                        // in order, and the first match whose option is in overnightOptions wins.
                        return OvernightOption.ViaDate;
                    }
                    // Scenario 2: Start date is one day earlier than training start, end date is the same, and OverNightOption is DayBefore
                    else if (start.Value.Date == trainingStart.Date.AddDays(-1) && end.Value.Date == trainingEnd.Date && overnightOptions.Contains(OvernightOption.DayBefore))
                    {
                        // Dates shifted as SaveOvernightOption shifts them for DayBefore, from the
                        // 9th to the 12th for a training on the 10th to the 12th, map back to
                        // DayBefore here.
                        return OvernightOption.DayBefore;
                    }
                    // Scenario 3: Start date is the same, end date is one day after training end, and OverNightOption is FollowingDay
                    else if (start.Value.Date == trainingStart.Date && end.Value.Date == trainingEnd.Date.AddDays(1) && overnightOptions.Contains(OvernightOption.FollowingDay))
                    {
                        // Requires an unchanged start and an end exactly one day after the
                        // training end. The 10th to the 13th for a training on the 10th to the
                        // 12th matches.
                        return OvernightOption.FollowingDay;
                    }
                    // Scenario 4: Start date is one day earlier, and end date is one day after training end, and OverNightOption is DayBeforeAndFollowingDay
                    else if (start.Value.Date == trainingStart.Date.AddDays(-1) && end.Value.Date == trainingEnd.Date.AddDays(1) && overnightOptions.Contains(OvernightOption.DayBeforeAndFollowingDay))
                    {
                        // Requires both one-day shifts, the 9th to the 13th for a training on the
                        // 10th to the 12th. If DayBeforeAndFollowingDay is not allowed, control
                        // falls through to the NotSpecified check.
                        return OvernightOption.DayBeforeAndFollowingDay;
                    }
                }
                // Scenario 5: Night stay is not required, and OverNightOption is NoOvernight
                else if (overnightOptions.Contains(OvernightOption.NoOvernight))
                {
                    // When isRequired is false, the stored dates are not examined at all, and
                    // NoOvernight is returned whenever the list allows it.
                    return OvernightOption.NoOvernight;
                }
            }

            // Scenario 6: Default case, OverNightOption is NotSpecified
            if (overnightOptions.Contains(OvernightOption.NotSpecified))
            {
                // Also reached when the dates fit none of the four patterns, for example a start
                // two days early, or when the matching option is not in the list.
                return OvernightOption.NotSpecified;
            }
            // Null means that NotSpecified is not allowed and no earlier case applied, so callers
            // must handle a null result.
            return null;
        }

    }
}
