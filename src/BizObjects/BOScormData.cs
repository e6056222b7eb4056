/*
 * Builds SCORM-based learning statistics from SQL Server stored procedures and returns them as
 * DataTables, DataRows or scalar results. For theme statistics, InitializeThemeStructure loads a
 * theme's item structure, adds result columns and indexes the rows by ref_id in a Hashtable.
 * ProcessThemeForUser then fetches each user's SCORM rows and passes every matching trackable item
 * to UpdateThemeStructureWithUserData, which uses HandleLessonStatus and HandleScore to write into
 * those shared rows, so counters add up over all processed users. For tests,
 * SelectThemeItemsForTestTheme2 parses the cmi.customdata value through
 * GetCatalogEntriesFromCmiCustomdata into a ';'-joined catalog entry list and hands it to
 * BOTestsystem. Each database call creates its own DbAccess and closes it in a finally block,
 * except the session-existence check, which runs through Dapper on a connection scoped by using.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web;
using System.Text;
using System.Linq;
using Dapper;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Factors handling scorm data
    /// </summary>
    [ComVisible(true)]
    public class BOScormData
    {
        /// <summary>
        /// One log4net logger for every static method here; it records per-user debug traces while
        /// results are aggregated, and warnings in the methods that catch exceptions and return
        /// null or an error code.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOScormData));

        #region Columns and Tables

        /// <summary>
        /// Column name strings exposed to callers as static fields; no method in this class reads
        /// them.
        /// </summary>
        public static class Columns
        {
            public static string UserId = "intUserCn";
            public static string UserItemCertificateId = "userItemCertificate_id";
            public static string ItemVersion = "item_version";
        }

        #endregion

        #region Types

            /// <summary>
            /// Decides what InitializeThemeStructure does with an item that has a masteryscore but
            /// is flagged neither as exercise nor as exam: MakeExercise and MakeExam set the
            /// matching flags and counters, while DoNotChange matches no case in that switch, so
            /// the row stays as loaded.
            /// </summary>
            public enum MasteryscoreHandling
            {
                MakeExercise = 0,
                MakeExam = 1,
                DoNotChange = 2
            }

            /// <summary>
            /// Enum.IsDefined with a string compares it against member names exactly, so "MakeExam"
            /// parses, while "makeexam" or the numeric text "1" throw ArgumentOutOfRangeException
            /// before Enum.Parse runs.
            /// </summary>
            public static MasteryscoreHandling ParseMasteryscoreHandling(string masteryscoreHandling)
            {
                if (!Enum.IsDefined(typeof (MasteryscoreHandling), masteryscoreHandling))
                    throw new ArgumentOutOfRangeException(
                        string.Format("{0} is not a valid MasteryscoreHandling name", masteryscoreHandling));
                // Reached only for a defined name, so this parse cannot fail.
                return (MasteryscoreHandling) Enum.Parse(typeof (MasteryscoreHandling), masteryscoreHandling);
            }
        #endregion


        /// <summary>
        /// Calculates and saves THEME-USAGE per USER for ALL THEMES caused by change of the structure of scorm packages
        /// Tables must be truncated before
        /// </summary>
        public static void CalculateThemeUsagePerUser(Guid? mandator_id)
        {
            // A single parameter list is reused for every mandator; it is cleared at the start of
            // each loop pass so that only one @mandator_id goes to each call.
            var parameters = new List<SqlParameter>();

            var mandatorGuids = new List<Guid>();

            // Without a mandator id, the ids of all rows returned by BOMandator.Select are
            // collected; each row's id column must hold a Guid, or the cast in the loop throws
            // InvalidCastException.
            if (!mandator_id.HasValue)
            {
                int mandatorReturnCount = 0;
                var mandatorsDataView = BOMandator.Select(BOMandator.SortOrder.NameAsc, 0, false, 1, 1000, ref mandatorReturnCount, string.Empty, false, null, false);
                // If no mandator rows come back, the list stays empty and the method returns
                // without calling the stored procedure.
                if (mandatorsDataView.Rows.Count > 0)
                {
                    foreach (DataRow row in mandatorsDataView.Rows)
                    {
                        mandatorGuids.Add((Guid)row["id"]);
                    }
                }
            }
            else
            {
                mandatorGuids.Add(mandator_id.Value);
            }

            // One stored procedure call per mandator, each on its own DbAccess; a
            // DatabaseException on one mandator still closes that connection in finally but stops
            // processing of the mandators after it.
            foreach (var mandator in mandatorGuids)
            {
                parameters.Clear();
                parameters.Add(new SqlParameter("@mandator_id", mandator));

                Veldabex.DataAccess.DbAccess dbAccess = new Veldabex.DataAccess.DbAccess();
                try
                {
                    dbAccess.CommandTimeout = 3600; // 1 hour timeout, probably still enough, 300 secs is too small when having lots of data
                    // Any status other than 0 is turned into a DatabaseException that carries the
                    // procedure name and the status.
                    int status = dbAccess.Execute("sp_StatisticsCalculateThemeUsagePerUser", parameters);
                    if (status != 0)
                        throw new DatabaseException("sp_StatisticsCalculateThemeUsagePerUser", status);
                }
                finally
                {
                    dbAccess.CloseConnection();
                }
            }
        }


        /// <summary>
        /// Determines items with scorm-info of a theme, puts identifier and title in a dataset
        /// </summary>
        /// <param name="theme_id">id of the theme</param>
        /// <returns>dataset with columns 'theme_id', 'parent_id', 'ref_id', 'title', 'exercises', 'exceptions' 
        /// and 'masteryscore</returns>
        private static DataSet SelectStructureWithSCORMInfo(Guid theme_id)
        {
            // Loads the item structure of one theme; the returned DataSet goes to the caller, and
            // InitializeThemeStructure's callers dispose it when they are done.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@theme_id", theme_id));
            
            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet dataset;
                // A return code other than 0 throws DatabaseException, so a null result only comes
                // back when the procedure returns 0 and fills no DataSet.
                int retCode = dbAccess.GetDataSetRows(out dataset, "sp_StatisticsGetThemeStructure", parameters);
                if (retCode != 0)
                    throw new DatabaseException("sp_StatisticsGetThemeStructure", retCode);

                return dataset;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns UserData for the selected Items
        /// </summary>
        /// <param name="theme_id">id of the theme</param>
        /// <param name="user_id">user id</param>
        /// <returns>dataset with columns 'theme_id', 'parent_id', 'ref_id', 'exercises' 
        /// and 'masteryscore' for the selected items</returns>
        private static DataSet GetSCORMDataForThemeAndUser(Guid theme_id, int user_id, Guid? themeSession_id)
        {
            // Fetches the SCORM rows of one user for one theme; ProcessThemeForUser matches them
            // to the structure rows by ref_id and disposes the result.
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@theme_id", theme_id));
            parameters.Add(new SqlParameter("@user_id", user_id));
            // The session parameter is only added when a session id is given; with null it is left
            // out of the call entirely.
            if (themeSession_id.HasValue)
            {
                parameters.Add(new SqlParameter("@themeSession_id", themeSession_id.Value));
            }

            try
            {
                DataSet dataset;
                int retCode = dbAccess.GetDataSetRows(out dataset, "sp_GetSCORMDataForThemeAndUser", parameters);
                if (retCode != 0)
                    throw new DatabaseException("sp_GetSCORMDataForThemeAndUser", retCode);

                return dataset;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Fetches a list of users with statistics for given theme_id and target group_id
        /// </summary>
        /// <param name="themeID">id of theme</param>
        /// <param name="globalSearch">global search attribute</param>
        /// <param name="nMaxRecords">maximum amount of records returned</param>
        /// <param name="nCursorPos">current cursor position</param>
        /// <param name="nMaxRecordsInDatabase">maximum amount of records</param>
        /// <returns>data table with attributes</returns>
        public static DataTable GetSCORMDataForThemeAndTargetGroups(int currentUserId, Guid themeID, string globalSearch,
            string division, string office, List<int> targetGroupIds, List<Guid> orgUnitIds, bool includeOnlyOULeafManagers, bool isAuthorizedForAllTgsContent,int? nMaxRecords, int nCursorPos, ref int nMaxRecordsInDatabase, int nSortSpec)
        {

            // 1) Search-String in 2 Teile zerlegen
            Tuple<string, string> pattern = Veldabex.DataAccess.DbUtil.SplitSeachPattern(globalSearch, true);

            // The SQL parameters are collected here in the order the stored procedure expects
            // them.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            parameters.Add(new SqlParameter("@theme_id", themeID));
            parameters.Add(new SqlParameter("@pattern1", pattern.Item1));
            parameters.Add(new SqlParameter("@pattern2", pattern.Item2));
            parameters.Add(new SqlParameter("@division", division));
            parameters.Add(new SqlParameter("@office", office));
            parameters.Add(Veldabex.DataAccess.DbUtil.Param("@targetGroupIds", targetGroupIds));
            parameters.Add(Veldabex.DataAccess.DbUtil.Param("@orgUnitIds", orgUnitIds));

            // Cursor positions of 0 or below are sent as 1, so 0 and -3 both become 1 while 5
            // stays 5.
            if (nCursorPos > 0)
                parameters.Add(new SqlParameter("@cursorPos", nCursorPos));
            else
                parameters.Add(new SqlParameter("@cursorPos", 1)); //Im Original ist der Parameter nullable!

            // Null or -1 sends an Int parameter with no value; every other number, including other
            // negatives such as -2, is passed through unchanged.
            parameters.Add(nMaxRecords == null || nMaxRecords == -1
                               ? new SqlParameter("@recordsPerPage", System.Data.SqlDbType.Int)
                               : new SqlParameter("@recordsPerPage", nMaxRecords));
            parameters.Add(new SqlParameter("@sortOrder", nSortSpec));
            // This parameter goes in with the caller's value and comes back with the value the
            // procedure wrote; it is read after the call and stored back into the ref argument.
            SqlParameter parameterRecordsInDatabase = new SqlParameter("@recordsInDatabase",
                                                                       nMaxRecordsInDatabase);
            parameterRecordsInDatabase.Direction = ParameterDirection.InputOutput;
            parameters.Add(parameterRecordsInDatabase);
            parameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            parameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));


            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet dataset;
                dbAccess.GetDataSetRows(out dataset, "sp_StatisticsCalculateResultsTGTheme", parameters);
                // The output value is converted by ToString and Int32.Parse; a DBNull output turns
                // into an empty string, and Parse then throws FormatException.
                nMaxRecordsInDatabase = Int32.Parse(parameterRecordsInDatabase.Value.ToString());
                return dataset.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// gets a data table containg the themeSessions for the given user
        /// </summary>
		public static DataTable GetThemeSessions(Guid theme_id, int user_id)
        {
			// Returns all theme sessions of a user for one theme; GetCurrentThemeSession takes the
			// first row as the newest one.
			DbAccess dbAccess = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@theme_id", theme_id));
            parameters.Add(new SqlParameter("@user_id", user_id));

            try
            {
                // Uses the GetDataSetRows overload that returns the DataSet directly, and hands
                // back only its first table.
                return dbAccess.GetDataSetRows("sp_GetThemeSessions", parameters).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// gets a data row containing the themeSession with the given id
        /// </summary>
		public static DataRow GetThemeSession(Guid themeSession_id)
        {
		    // Returns the single row for a theme session id.
		    DbAccess dbAccess = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@themeSession_id", themeSession_id));

            try
            {
                // Takes the first row without checking; if no session matches the id, Rows[0]
                // throws IndexOutOfRangeException.
                return dbAccess.GetDataSetRows("sp_GetThemeSession", parameters).Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

		/// <summary>
		/// gets a data row containing the current themeSession for the given userId (last inserted)
		/// </summary>
		public static DataRow GetCurrentThemeSession(Guid theme_id, int user_id)
        {
		    // Returns null both when the table is null and when the user has no session for the
		    // theme.
		    DataTable themesessions = GetThemeSessions(theme_id, user_id);
            if (themesessions != null && themesessions.Rows.Count > 0)
            {
                // the first row is the youngest (Sort Expression: insertdate DESC)
			    return themesessions.Rows[0];
            }
		    return null;            
		}

        /// <summary>
        /// Aggregates the results of every learner chosen by target groups and org units into one
        /// structure table: per-item counters add up across users, and completedPercent is the sum
        /// of each user's completion percentage.
        /// </summary>
        public static DataTable SelectStructureWithSCORMInfoAndUserResults(int currentUserId, Guid mandator_id, Guid theme_id, MasteryscoreHandling msh, int? targetGroup1_id, int? targetGroup2_id, List<int> targetGroupIDList, List<Guid> orgUnitIds, bool includeOnlyOULeafManagers, out double completedPercent, out int countExercises, out int countExams, out int countActualLearners, out int countAllUsers)
        {
            // The out values are set first so they hold zero on every early return, including the
            // null return for an empty theme id.
            completedPercent = 0;
            countExercises = 0;
            countExams = 0;
            countActualLearners = 0;
            countAllUsers = 0;
		    if (theme_id.Equals(Guid.Empty))
		        return null;

            // A target group id of -1 means no filter and is turned into null before the user
            // lookups.
            if (targetGroup1_id.HasValue && targetGroup1_id == -1) targetGroup1_id = null;
            if (targetGroup2_id.HasValue && targetGroup2_id == -1) targetGroup2_id = null;

            DataSet themeStructure = null;
	        // Two user lookups: this one passes null for both target groups and false as the last
	        // argument and only gives countAllUsers; the second passes the chosen groups and true
	        // and gives the learners whose data is processed.
	        DataTable usersAll = BOStatistics.FillUsersByTargetGroups(currentUserId, mandator_id, null, null, targetGroupIDList,
                orgUnitIds, includeOnlyOULeafManagers, theme_id, null, null, false);
            countAllUsers = usersAll.Rows.Count;

            DataTable users = BOStatistics.FillUsersByTargetGroups(currentUserId, mandator_id, targetGroup1_id, targetGroup2_id, targetGroupIDList,
                orgUnitIds, includeOnlyOULeafManagers, theme_id, null, null, true);

            // The learner count becomes the starting notAttempted value of every item; for
            // example, with 10 learners of whom 3 report completed and 2 incomplete for an item,
            // that item ends with notAttempted 5 and sumCompleted 3.
            countActualLearners = users.Rows.Count;
            try
            {
                int userId = 0;
                int itemCount;
                Hashtable themeStructureItems;
                // All users write into the same structure rows, so rightCount/wrongCount and
                // sumCompleted add up, while status, exerciseScore and examScore keep whatever the
                // last processed user wrote.
                themeStructure = InitializeThemeStructure(theme_id, msh, countActualLearners, out itemCount, out themeStructureItems, ref countExercises, ref countExams);
                if (themeStructure == null)
                    return null;

                foreach (DataRow user in users.Rows)
                {
                    userId = Convert.ToInt32(user["user_id"]);
                    // Passes null as the session, so the rows of all of the user's sessions are
                    // used.
                    double userCompletedPercent = ProcessThemeForUser(theme_id, userId, null, themeStructureItems, itemCount);

                    // Users without any SCORM rows are only logged and add nothing to the sum,
                    // though they still count in countActualLearners.
                    if (userCompletedPercent == -1) // no SCORM data
                        log.WarnFormat("ProcessThemeForUser returned -1 for user {0}!!!", userId);
                    else
                    {
                        // This is a plain sum over users, not an average: two users at 50 and 100
                        // percent give 150, and that sum is what the out parameter returns.
                        completedPercent += userCompletedPercent;
                        log.DebugFormat("Added {0} to completedPercent from user {1}, sum is now: {2}", userCompletedPercent, userId, completedPercent);
                    }
                }

                return themeStructure.Tables[0];
            }
            finally
            {
                // The DataSet and the learner table are disposed even when processing throws; the
                // first table of the structure is still what the method returns.
                if (themeStructure != null)
                    themeStructure.Dispose();
                if (users != null)
                    users.Dispose();
            }
        }

        /// <summary>
        /// Determines items with scorm-info of a theme, puts identifier and title in a datatable
        /// </summary>
        /// <param name="theme_id">id of the theme</param>
        /// <param name="user_id">id of the user</param>
        /// <param name="themeSession_id">if given only a current session otherwise if null all sessions</param>
		public static DataTable SelectStructureWithSCORMInfoAndUserResults(Guid theme_id, MasteryscoreHandling msh, int user_id, Guid? themeSession_id, out double completedPercent, out int countExercises, out int countExams)
        {
            // Same result columns as the group overload, but for one user and optionally one
            // session, so counters hold 0 or 1 and notAttempted starts at 1.
            completedPercent = 0;
            countExercises = 0;
            countExams = 0;
		    if (theme_id.Equals(Guid.Empty))
		        return null;

            DataSet themeStructure = null;
            try
            {
                int itemCount;
                Hashtable themeStructureItems;
                // A userCount of 1 makes every item start with notAttempted 1, which drops to 0
                // once the user has a counted lesson status for it.
                themeStructure = InitializeThemeStructure(theme_id, msh, 1, out itemCount, out themeStructureItems, ref countExercises, ref countExams);
                if (themeStructure == null)
                    return null;

                // Can return -1 when the user has no SCORM rows for the theme or the chosen
                // session.
                completedPercent = ProcessThemeForUser(theme_id, user_id, themeSession_id, themeStructureItems, itemCount);
            
                return themeStructure.Tables[0];
            }
            finally
            {
                if (themeStructure != null)
                    themeStructure.Dispose();
            }
        }

        /// <summary>
        /// Loads the theme structure, adds empty result columns, normalizes exercise/exam flags and
        /// masteryscores, counts trackable child items and builds the ref_id lookup; userCount sets
        /// the starting notAttempted of every row.
        /// </summary>
        private static DataSet InitializeThemeStructure(Guid theme_id, MasteryscoreHandling msh, int userCount, out int itemCount, out Hashtable themeStructureItems, ref int countExercises, ref int countExams)
        {
            DataSet themeStructure = SelectStructureWithSCORMInfo(theme_id);
            itemCount = 0;
            // A missing structure gives null for both the DataSet and the lookup, and both callers
            // then return null.
            if (themeStructure == null)
            {
                themeStructureItems = null;
                return null;
            }

            // These columns are where HandleScore and HandleLessonStatus later write; their names
            // must match the strings used there.
            themeStructure.Tables[0].Columns.Add("exerciseScore", typeof (double));
            themeStructure.Tables[0].Columns.Add("exerciseResult", typeof (int));
            themeStructure.Tables[0].Columns.Add("examScore", typeof (double));
            themeStructure.Tables[0].Columns.Add("examResult", typeof (int));

            themeStructure.Tables[0].Columns.Add("rightCountExercises", typeof(int));
            themeStructure.Tables[0].Columns.Add("wrongCountExercises", typeof(int));
            themeStructure.Tables[0].Columns.Add("rightCountExams", typeof(int));
            themeStructure.Tables[0].Columns.Add("wrongCountExams", typeof(int));

            // status holds the raw lesson_status text; notAttempted and sumCompleted are per-item
            // counters over all users.
            themeStructure.Tables[0].Columns.Add("status", typeof(string));
            themeStructure.Tables[0].Columns.Add("notAttempted", typeof(int));
            themeStructure.Tables[0].Columns.Add("sumCompleted", typeof(int));

            // build Hashtable for fast lookup of ThemeStructure rows
            themeStructureItems = new Hashtable();

            foreach (DataRow themeStructureRow in themeStructure.Tables[0].Rows)
            {
                log.DebugFormat("Processing in theme (id: {2}) SCO {0} (ref_id: {1})", themeStructureRow["title"], themeStructureRow["ref_id"], theme_id);

                // Rows without a parent get Guid.Empty and are never counted in itemCount, even
                // when trackable; only child rows with trackable equal to 1 count, so a root row
                // plus 3 trackable items gives itemCount 3.
                if (DBNull.Value.Equals(themeStructureRow["parent_id"]))
                    themeStructureRow["parent_id"] = Guid.Empty;
                else if (Convert.ToInt32(themeStructureRow["trackable"]) == 1)
                    itemCount++;

                // An item with a masteryscore but neither flag is reclassified according to msh;
                // with DoNotChange it stays unflagged and adds to no counter.
                if (!DBNull.Value.Equals(themeStructureRow["masteryscore"]))
                {
                    // handling if masteryscoreHandling says to do something, with items 
                    // that do have a masteryscore, but not don't have exam or exercise
                    if (Convert.ToInt32(themeStructureRow["isExercise"]) == 0 && Convert.ToInt32(themeStructureRow["isExam"]) == 0)
                    {
                        switch (msh)
                        {
                            case MasteryscoreHandling.MakeExam:
                                themeStructureRow["exams"] = 1;
                                themeStructureRow["isExam"] = 1;
                                break;
                            case MasteryscoreHandling.MakeExercise:
                                themeStructureRow["exercises"] = 1;
                                themeStructureRow["isExercise"] = 1;
                                break;
                        }
                    }
                }
                else if (Convert.ToInt32(themeStructureRow["isExercise"]) == 1 || Convert.ToInt32(themeStructureRow["isExam"]) == 1)
                {
                    // make sure masteryscore is set to 100 if not defined in the manifest in an exam or exercise
                    themeStructureRow["masteryscore"] = 100;
                }

                // Flagged rows always get a counter of 1, whatever the procedure delivered; for
                // unflagged rows the loaded value is summed below and must convert to int, since a
                // DBNull there makes Convert.ToInt32 throw InvalidCastException.
                if (Convert.ToInt32(themeStructureRow["isExercise"]) == 1)
                    themeStructureRow["exercises"] = 1;
                if (Convert.ToInt32(themeStructureRow["isExam"]) == 1)
                    themeStructureRow["exams"] = 1;

                // -1 marks "no result yet"; HandleScore overwrites it with 1 (score reached) or 0.
                themeStructureRow["exerciseResult"] = -1;
                themeStructureRow["examResult"] = -1;
                themeStructureRow["rightCountExercises"] = 0;
                themeStructureRow["wrongCountExercises"] = 0;
                themeStructureRow["rightCountExams"] = 0;
                themeStructureRow["wrongCountExams"] = 0;
                themeStructureRow["sumCompleted"] = 0;
                // Every item starts with all users counted as not attempted; HandleLessonStatus
                // subtracts one for each recognized status.
                themeStructureRow["notAttempted"] = userCount;

                // The totals are summed through the ref parameters, so they add to whatever the
                // caller passed in, which is zero in both callers.
                countExercises += Convert.ToInt32(themeStructureRow["exercises"]);
                countExams += Convert.ToInt32(themeStructureRow["exams"]);

                // Rows are keyed by the boxed ref_id value; a duplicate ref_id replaces the
                // earlier row in the lookup, and the SCORM rows must carry ref_id with the same
                // type and value for the lookup to hit.
                themeStructureItems[themeStructureRow["ref_id"]] = themeStructureRow;
            }

            return themeStructure;
        }

        /// <summary>
        /// process all items of a theme for a specific user
        /// </summary>
        private static double ProcessThemeForUser(Guid theme_id, int user_id, Guid? themeSession_id, Hashtable themeStructureItems, int itemCount)
        {
            // Returns -1 for a user without SCORM rows, 0 when the theme has no counted items, and
            // otherwise the share of completed items in percent.
            double completedPercent = 0;

            DataSet userScormData = null;
            try
            {
                // fetch SCORM data per userid
                userScormData = GetSCORMDataForThemeAndUser(theme_id, user_id, themeSession_id);
                // -1 tells the caller the user has no SCORM data at all, which differs from a user
                // who has data but completed nothing.
                if (userScormData == null || userScormData.Tables[0].Rows.Count == 0)
                    return -1;

                int countCompleted = 0;

                foreach (DataRow scormDataRow in userScormData.Tables[0].Rows)
                {
                    // Looks up the structure row by the SCORM row's ref_id; a missing key gives
                    // null.
                    DataRow themeStructureRow = (DataRow) themeStructureItems[scormDataRow["ref_id"]];

                    // SCORM rows for items that are not in the structure or not trackable are
                    // skipped, so they change neither counters nor completion.
                    if (themeStructureRow == null || Convert.ToInt32(themeStructureRow["trackable"]) != 1)
                    {
                        log.DebugFormat("Not counting SCO, either not trackable, or themeStructureRow == {0} == null", themeStructureRow);
                        continue;
                    }

                    // countCompleted is passed by ref, so each completed or passed status raises
                    // this user's total.
                    UpdateThemeStructureWithUserData(themeStructureRow, scormDataRow, ref countCompleted, user_id);
                }

                // With itemCount 0 the division is skipped and the result stays 0; otherwise 3
                // completed of 4 items gives 3 * 100.0 / 4 = 75.0.
                if (itemCount > 0)
                {
                    completedPercent = countCompleted * 100.0 / itemCount;
                    log.DebugFormat("completedPercent for user {0} is {1}; {2} * 100.0 / {3}", user_id, completedPercent, countCompleted, itemCount);
                }
            }
            finally
            {
                // The user's DataSet is disposed on every path, including the early -1 return.
                if (userScormData != null)
                    userScormData.Dispose();
            }

            return completedPercent;
        }

        /// <summary>
        /// Applies one SCORM row to its structure row: the lesson status first, then the score,
        /// each only when the column is not null.
        /// </summary>
        private static void UpdateThemeStructureWithUserData(DataRow themeStructureRow, DataRow scormDataRow, ref int countCompleted, int user_id)
        {
            string title = themeStructureRow["title"].ToString();
            log.DebugFormat("Processing {0} for user {1}", title, user_id);

            if (!scormDataRow.IsNull("lesson_status"))
            {
                string state = scormDataRow["lesson_status"].ToString();
                countCompleted = HandleLessonStatus(themeStructureRow, countCompleted, state);
            }

            if (!scormDataRow.IsNull("score"))
            {
                // Unboxes the score straight to double, so the column must arrive as a SQL float;
                // a decimal or real value would throw InvalidCastException.
                double score = (double)scormDataRow["score"];
                HandleScore(themeStructureRow, user_id, title, score);
            }
        }

        /// <summary>
        /// regardless where the lesson_status comes from (User_Item_Information or Coursestructure added
        /// </summary>
        private static int HandleLessonStatus(DataRow themeStructureRow, int countCompleted, string state)
        {
            // Lower-casing makes the match case-insensitive, so "Passed" counts like "passed".
            switch (state.ToLower())
            {
                // completed and passed raise both this user's count and the item's sumCompleted,
                // and remove one from notAttempted.
                case "completed":
                case "passed":
                    countCompleted++;
                    themeStructureRow["sumCompleted"] = Convert.ToInt32(themeStructureRow["sumCompleted"]) + 1;
                    log.DebugFormat("status == passed => countCompleted = {0}, themeStructureRow[sumCompleted] = {1}",
                                 countCompleted, Convert.ToInt32(themeStructureRow["sumCompleted"]));
                    themeStructureRow["notAttempted"] = Convert.ToInt32(themeStructureRow["notAttempted"]) - 1;
                    break;
                // These states mark the item as attempted without counting it as completed; any
                // other text, such as "not attempted", changes no counter.
                case "browsed":
                case "incomplete":
                case "failed":
                    themeStructureRow["notAttempted"] = Convert.ToInt32(themeStructureRow["notAttempted"]) - 1;
                    break;
            }

            log.DebugFormat("Updated status to {0}", state);

            // The status keeps its original case and is overwritten for every user, so after a
            // group run it holds the state of the last user processed.
            themeStructureRow["status"] = state;
            // The updated count is returned because the parameter is passed by value.
            return countCompleted;
        }

        /// <summary>
        /// regardless where the score comes from (User_Item_Information or Coursestructure added
        /// </summary>
        private static void HandleScore(DataRow themeStructureRow, int user_id, string title, double score)
        {
            // Falls back to 100 when the structure row has no masteryscore, which can only happen
            // for items flagged neither as exercise nor as exam.
            double masteryscore = 100.0;
            if (!DBNull.Value.Equals(themeStructureRow["masteryscore"]))
                masteryscore = Convert.ToDouble(themeStructureRow["masteryscore"]);
            else
                log.DebugFormat("Score = {0}, masteryscore == null (using 100 as default) in {1}, user {2} (maybe an SCO not marked as Exam or Exercise sends score values...)", score, title, user_id);

            string field = null;

            log.DebugFormat("Updated score to {0}, masteryscore is {1}", score, masteryscore);

            // The pass test is score >= masteryscore, so a score of 80 against a masteryscore of
            // 80 counts as right; an item flagged as both exercise and exam is counted in both
            // branches.
            if (Convert.ToInt32(themeStructureRow["isExercise"]) == 1)
            {
                themeStructureRow["exerciseResult"] = (score >= masteryscore) ? 1 : 0;
                themeStructureRow["exerciseScore"] = score;
                field = (score >= masteryscore) ? "rightCountExercises" : "wrongCountExercises";
                // The right or wrong counter grows by one per SCORM row, so with several users or
                // sessions it adds up over all of them.
                themeStructureRow[field] = Convert.ToInt32(themeStructureRow[field]) + 1;
            }
            if (Convert.ToInt32(themeStructureRow["isExam"]) == 1)
            {
                themeStructureRow["examResult"] = (score >= masteryscore) ? 1 : 0;
                themeStructureRow["examScore"] = score;
                field = (score >= masteryscore) ? "rightCountExams" : "wrongCountExams";
                themeStructureRow[field] = Convert.ToInt32(themeStructureRow[field]) + 1;
            }
        }

        /// <summary>
        /// Determines items with scorm-info of a theme, including the catalogEntry, puts identifier and title in a dataset
        /// Only exercised rows are dealt with
        /// </summary>
        /// <param name="theme_id">id of the theme</param>
        /// <returns>dataset with columns 'theme_id', 'parent_id', 'ref_id', 'title', 'masteryscore' and 'catalogentry'</returns>
        private static DataSet SelectExercisedItemsWithCatalogEntries(Guid theme_id)
        {
            // Loads the exercise items of a theme together with their catalog entries; a non-zero
            // return code throws DatabaseException.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@theme_id", theme_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet dataset;
                int retCode = dbAccess.GetDataSetRows(out dataset, "sp_StatisticsGetExerciseItemsWithCatalogEntries", parameters);
                if (retCode != 0)
                    throw new DatabaseException("sp_StatisticsGetExerciseItemsWithCatalogEntries", retCode);

                return dataset;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Gathers catalog entries from the stored cmi.customdata of one test theme, or of every
        /// test with a result for the user when testTheme_id is empty, and resolves them to items
        /// of theme_id; with titlesFromTAS the title parsed for each catalog entry becomes the
        /// subTitle.
        /// </summary>
        public static DataTable SelectThemeItemsForTestTheme2(Guid testTheme_id, Guid theme_id, int userId, bool titlesFromTAS)
        {
            // The title table exists only when titlesFromTAS is set; passing null lets
            // GetCatalogEntriesFromCmiCustomdata skip collecting titles.
            Hashtable titlesFormCatalogEntries = null;
            if (titlesFromTAS)
            {
                titlesFormCatalogEntries = new Hashtable();
            }
            
            StringBuilder catalogEntries;
            // A specific test theme is read directly; otherwise the entries of all tests with a
            // result are concatenated.
            if (!testTheme_id.Equals(Guid.Empty))
            {
                catalogEntries = new StringBuilder(GetCatalogEntriesFromCmiCustomdata(testTheme_id, userId, titlesFormCatalogEntries));
            }
            else
            {
                catalogEntries = new StringBuilder(); 
                DataTable tests = GetTestsWithResultForUser(userId);
                if (tests != null)
                {
                    foreach (DataRow test in tests.Rows)
                    {
                        string catEntry = GetCatalogEntriesFromCmiCustomdata((Guid)test["theme_id"], userId, titlesFormCatalogEntries);
                        // Empty results are skipped, and the rest are joined by ";", so entries
                        // "1:10" and "2:20" from two tests become "1:10;2:20".
                        if (catEntry != null && !catEntry.Equals(string.Empty))
                        {
                            if (catalogEntries.Length > 0)
                                catalogEntries.Append(";");
                            catalogEntries.Append(catEntry);
                        }
                    }
                }
            }

            // The combined entry string goes to BOTestsystem, which returns the matching items of
            // theme_id for the user.
            DataTable itemsFromCatalogEntries = BOTestsystem.SelectItemsFromCatalogEntries(userId, theme_id, catalogEntries.ToString());
            if (titlesFromTAS)
            {
                foreach (DataRow itemsFromCatalogEntry in itemsFromCatalogEntries.Rows)
                {
                    // The lookup key is the catalog id, the second field of a customdata entry, so
                    // the item's CatalogEntry text must equal that id for a subTitle to be set;
                    // rows without a match keep their subTitle.
                    string subTitle = titlesFormCatalogEntries[itemsFromCatalogEntry["CatalogEntry"].ToString()] as string;
                    if (subTitle != null)
                        itemsFromCatalogEntry["subTitle"] = subTitle;
                }
            }
            return itemsFromCatalogEntries;
        }

        /// <summary>
        /// Finds the test item in the test theme's structure, reads its cmi.customdata for the user
        /// and converts it into a ';'-separated list of "first:second" field pairs, filling the
        /// optional title table on the way; every failure path returns an empty string.
        /// </summary>
        private static string GetCatalogEntriesFromCmiCustomdata(Guid testTheme_id, int userId, Hashtable titlesFormCatalogEntries)
        {
            // if no tableExam is used in complete test: there are two items, '<orga>' and '<ADL node or test-sco' 
            // --> the test-sco we want to use...
            DataSet structure = SelectStructureWithSCORMInfo(testTheme_id);
            // No structure or no table gives an empty string, which callers treat as no entries.
            if (structure == null || structure.Tables == null || structure.Tables.Count == 0)
                return string.Empty;
            string refIdItem = null;
            DataTable structureTable = structure.Tables[0];
            // With exactly two rows the second row is used; otherwise the first row from index 1
            // on with a non-zero isExam is used, and row 0 is always skipped. The cast requires
            // isExam to arrive as int.
            if (structureTable.Rows.Count == 2)
                refIdItem = structureTable.Rows[1]["ref_id"].ToString();
            else
            {
                for (int i = 1; i < structureTable.Rows.Count; i++)
                {
                    if (((int)structureTable.Rows[i]["isExam"]) != 0)
                    {
                        refIdItem = structureTable.Rows[i]["ref_id"].ToString();
                        break;
                    }
                }
            }
            // No matching item means there is nothing to read, so an empty string is returned.
            if (refIdItem == null)
                return string.Empty;

            // Reads the customdata stored for that item and user; a missing row gives null.
            string cmiCustomdata = GetSCORMValue("cmi.customdata", testTheme_id, refIdItem, userId);

            // the cmi.customdata contains a string like this: '$LWE$=[1;211;Themenbibliothek;instructionid;lernimpuls-definition=0];[2;212;Sicherer Umgang mit der Software;instructionid;testtheme-id=feb2f2ed-1a20-4e98-b2b1-68c5ce0e8430]'
            // we need to extract the catalogid (second variable after binding-id) and the title (3rd variable: indexing starting at 0)
            // the catalogEntries are in another storage (customdata contains only entries valid for the user at the current moment)
            // the cmi.customdata is 255 chars big, so the amount of catalog entries is limited..
            if (cmiCustomdata == null || !cmiCustomdata.StartsWith("$LWE$="))
            {
                // Non-empty data without the expected prefix is only logged; null or empty data
                // returns an empty string without a log entry.
                if (cmiCustomdata != null && !cmiCustomdata.Equals(string.Empty))
                    log.Info(string.Format("cmi.customdata containts unknown data: '{0}'", cmiCustomdata));
                // customdata empty means user has not started the test..
                return string.Empty;
            }

            // Removing the six prefix characters and every '[' leaves segments ending in ']'; each
            // segment is split on ';', segments with fewer than two fields, such as the empty one
            // after the final ']', are skipped, and the first two trimmed fields are joined by
            // ':', so "[7;42;Intro]" gives "7:42".
            StringBuilder catalogEntries = new StringBuilder(1000);
            //remove "$LWE$=" from start of string and remove "[" from String
            cmiCustomdata = cmiCustomdata.Remove(0, 6).Replace("[", "");

            // get parameters for each catalogEntry
            foreach (string catalogEntryStr in cmiCustomdata.Split(']'))
            {
                // read parameters into an array so it can be copied to catalogEntries
                string[] catalogEntryValues = catalogEntryStr.Split(';');
                if (catalogEntryValues.GetLength(0) >= 2)
                {
                    catalogEntryValues[0] = catalogEntryValues[0].Trim();
                    catalogEntryValues[1] = catalogEntryValues[1].Trim();
                    if (catalogEntries.Length != 0)
                        catalogEntries.Append(";");

                    // the CatalogId can have a version number seperated by a ':'. the don't belong to thw question-sco...
                    catalogEntries.Append(catalogEntryValues[0] + ":" + catalogEntryValues[1]);
                    // The third field, trimmed, is stored as the title under the second field, so
                    // the example above maps "42" to "Intro"; a repeated id keeps the last title.
                    if (catalogEntryValues.GetLength(0) >= 3 && titlesFormCatalogEntries != null)
                        titlesFormCatalogEntries[catalogEntryValues[1]] = catalogEntryValues[2].Trim();
                }
            }
            return catalogEntries.ToString();
        }

        /// <summary>
        /// reads a single scorm-value per user and refId
        /// </summary>
        public static DataSet GetSCORMValues(string variableName, Guid themeId, string refId, int userId)
        {
            // Runs sp_GetSCORMValue for one variable name, theme, item and user and returns the
            // whole DataSet; a non-zero return code throws DatabaseException.
            string storedprocedure = "sp_GetSCORMValue";

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@VariableName", variableName));
            parameters.Add(new SqlParameter("@theme_id", themeId));

            // A null or empty refId is sent as a VarChar parameter with no value rather than as an
            // empty string.
            if (refId == null || refId.Equals(string.Empty))
                parameters.Add(new SqlParameter("@RefID", SqlDbType.VarChar));
            else
                parameters.Add(new SqlParameter("@RefID", refId));

            // A userId of 0 or less is sent as a VarChar parameter with no value; a positive id is
            // sent as text, so 42 goes as "42".
            if (userId <= 0)
                parameters.Add(new SqlParameter("@userId", SqlDbType.VarChar));
            else
                parameters.Add(new SqlParameter("@userId", userId.ToString()));

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet dataset;

                int retCode = dbAccess.GetDataSetRows(out dataset, storedprocedure, parameters);
                if (retCode != 0)
                    throw new DatabaseException(storedprocedure, retCode);

                return dataset;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// reads a single scorm-value per user and refId
        /// </summary>
        public static string GetSCORMValue(string variableName, Guid themeId, string refId, int userId)
        {
            // Returns the data column of the first row as a string, or null when there is no
            // DataSet, no table or no row; a DBNull value gives an empty string.
            DataSet dataset = GetSCORMValues(variableName, themeId, refId, userId);
            try
            {
                if (dataset == null || dataset.Tables == null || dataset.Tables.Count == 0 || dataset.Tables[0].Rows == null || dataset.Tables[0].Rows.Count == 0 || dataset.Tables[0].Rows.Count == 0)
                    return null;

                return dataset.Tables[0].Rows[0]["data"].ToString();
            }
            finally
            {
                // The DataSet is disposed after the string has been taken from it, also when the
                // method returns null.
                if (dataset != null)
                    dataset.Dispose();
            }
        }

        /// <summary>
        /// reads the tests that have valid test result for user id
        /// </summary>
        public static DataTable GetTestsWithResultForUser(int userId)
        {
            // The user id is sent as its decimal text, as in GetSCORMValues.
            string storedprocedure = "sp_GetTestsWithResultForUser";

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@user_id", userId.ToString()));

            DbAccess dbAccess = new DbAccess();
            DataSet dataset = null;
            try
            {
                int retCode = dbAccess.GetDataSetRows(out dataset, storedprocedure, parameters);
                if (retCode != 0)
                    throw new DatabaseException(storedprocedure, retCode);

                // Returns the first table when there is one, and null when the DataSet is missing
                // or empty.
                if (dataset != null && dataset.Tables.Count > 0)
                    return dataset.Tables[0];
            }
            finally
            {
                if (dataset != null)
                    dataset.Dispose();
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Tests that already attended
        /// </summary>
        public static DataTable GetProcessedTestsForThemeAndUser(int userId, Guid theme_id, Mandator mandator)
        {
            // The result always has the columns ID and Title, and is returned empty when the user
            // has no test results.
            DataTable repeatingTests = new DataTable("WHTests");
            repeatingTests.Columns.Add("ID", typeof(Guid));
            repeatingTests.Columns.Add("Title", typeof(string));

            DataTable processedTests = GetTestsWithResultForUser(userId);
            if (processedTests == null) // no repeating tests
                return repeatingTests;

            foreach (DataRow processedTestRow in processedTests.Rows)
            {
                // A test only goes into the list when resolving its catalog entries against
                // theme_id yields at least one item; tests without matching items are skipped.
                DataTable repeatingCatalogEntries = SelectThemeItemsForTestTheme2((Guid)processedTestRow["theme_id"], 
                    theme_id,
                    userId, 
                    mandator.TestsystemWiederholungslisteShowTitleFromTAS);
                if (repeatingCatalogEntries == null || repeatingCatalogEntries.Rows.Count == 0)
                    continue;

                DataRow repeatingRow = repeatingTests.NewRow();
                // Each entry uses the test theme id as ID and the test's titleForLearners as
                // Title.
                repeatingRow["ID"] = processedTestRow["theme_id"];
                if (mandator.TestsystemWiederholungslisteShowTitleFromTAS)
                    repeatingRow["Title"] = processedTestRow["titleForLearners"];
                else
                    repeatingRow["Title"] = processedTestRow["titleForLearners"];

                repeatingTests.Rows.Add(repeatingRow);
            }
            
            return repeatingTests;
        }

		/// <summary>
		/// Ermittelt alle aktuell zugeordneten User und ihren Fortschritt für das angegebene Thema.
		/// </summary>
		public static DataTable GetCertificateState(AppUser user, Guid theme_id, string filter, string usernameFilter, bool bAscending, int nCursorPos, int? nMaxRecords,
			ref int nMaxRecordsInDatabase,
            List<Guid> filterOrgUnits = null, bool ignoreOrgUnits = true, bool includeOnlyOULeafManagers = false,
            List<int> filterTargetGroups = null, bool ignoreTargetGroups = true)
		{
            // 1) Search-String in 2 Teile zerlegen
            Tuple<string, string> pattern = Veldabex.DataAccess.DbUtil.SplitSeachPattern(filter, true);

            // 2) Parameter sammeln
            var parameterRecordsInDatabase = new SqlParameter("@recordsInDatabase", nMaxRecordsInDatabase)
            {
                Direction = ParameterDirection.InputOutput
            };

			// Parameters for the certificate state list; the search text is split into two
			// patterns, and paging works as in GetSCORMDataForThemeAndTargetGroups, except that
			// any nMaxRecords of 0 or below, not only -1, sends @recordsPerPage with no value.
			var parameters = new List<SqlParameter>()
			{
                new SqlParameter("current_user_id", SqlDbType.Int) { Value = user.UserId },
                new SqlParameter("@theme_id", theme_id),
                new SqlParameter("@pattern1", SqlDbType.NVarChar){ Value = pattern.Item1 },
                new SqlParameter("@pattern2", SqlDbType.NVarChar){ Value = pattern.Item2 },
                new SqlParameter("@usernameFilter", !string.IsNullOrEmpty(usernameFilter) ? (object)usernameFilter : DBNull.Value ),
				new SqlParameter("@sortOrder", bAscending ? 0 : 1),
				new SqlParameter("@cursorPos", nCursorPos),
				parameterRecordsInDatabase,
				nMaxRecords == null || nMaxRecords <= 0
					? new SqlParameter("@recordsPerPage", SqlDbType.Int)
					: new SqlParameter("@recordsPerPage", nMaxRecords),
				user != null && !user.HasFunction(Core.Enums.Function.FcnIsAuthorizedForAllTGs)
                    ? new SqlParameter("@tgm_user_id", user.UserId)
                    : new SqlParameter("@tgm_user_id", SqlDbType.Int),
                new SqlParameter("@ignoreOrgUnits", SqlDbType.Bit) { Value = ignoreOrgUnits },
                Veldabex.DataAccess.DbUtil.Param("@orgUnitIds", filterOrgUnits), // params must be in the same order as they are figuring in the stored procedure !
                new SqlParameter("@ignoreTargetGroups", SqlDbType.Bit) { Value = ignoreTargetGroups },
                Veldabex.DataAccess.DbUtil.Param("@targetGroupIds", filterTargetGroups),
                new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers),
                new SqlParameter("@multiItemSeparator",SqlDbType.NVarChar) { Value = '\uE000'.ToString() }
		    };

			// 3) Daten holen
            var dbAccess = new Veldabex.DataAccess.DbAccess();
			// Every failure, including a DatabaseException raised here, is caught below, logged
			// and turned into a null result; in that case the ref count is left as the caller
			// passed it.
			try
			{
			    DataSet dataset;
				int nRetCode = dbAccess.GetDataSetRows(out dataset, "sp_StatisticsGetCertificateStateForTheme", parameters);
				// A non-zero return code, a missing DataSet or a DataSet without tables are all
				// treated as a database error.
				if (nRetCode != 0 || dataset == null || dataset.Tables.Count == 0)
                    throw new DatabaseException("sp_StatisticsGetCertificateStateForTheme", nRetCode);

			    // Casts the output value directly to int; a DBNull output throws
			    // InvalidCastException, which the catch below turns into a null result.
			    nMaxRecordsInDatabase = (int)parameterRecordsInDatabase.Value;
			    return dataset.Tables[0];
			}
            catch (Exception ex)
            {
                // The warning lists the user id (-1 when there is no user), the filter, sort
                // direction and paging values, so a failed call can be traced from the log.
                string logMsg = string.Format("GetCertificateState({0}, {1}, {2}, {3}, {4}, {5})-Problem ",
                    user != null ? user.UserId : -1,
                    filter, bAscending, nCursorPos, nMaxRecords, nMaxRecordsInDatabase);
                log.Warn(logMsg, ex);
                return null;
            }
			finally
			{
				dbAccess.CloseConnection();
			}
		}

		/// <summary>
		/// Ermittelt den Fortschritt für einen einzelnen User für das angegebene Thema.
		/// </summary>
		public static DataRow GetCertificateState(Guid theme_id, int userId)
		{
			// Single-user variant: returns the first row of the procedure's result, or null when
			// anything fails.
			var parameters = new List<SqlParameter>
			{
				new SqlParameter("@theme_id", theme_id),
				new SqlParameter("@intUserCn", userId)
			};

            // 3) Daten holen
            var dbAccess = new Veldabex.DataAccess.DbAccess();
			try
			{
                DataSet dataset;
                int retCode = dbAccess.GetDataSetRows(out dataset, "sp_StatisticsGetCertificateState", parameters);
                // An empty result is also raised as DatabaseException, so no row and a database
                // error both end in the catch and return null.
                if (retCode != 0 || dataset == null || dataset.Tables.Count == 0 || dataset.Tables[0].Rows.Count == 0)
                    throw new DatabaseException("sp_StatisticsGetCertificateState", retCode);

			    return dataset.Tables[0].Rows[0];
			}
            catch (Exception ex)
            {
                log.Warn("GetCertificateState-Problem", ex);
                return null;
            }
			finally
			{
				dbAccess.CloseConnection();
			}
        }


        /// <summary>
        /// Passes Guid.Empty and user ids of 0 or below as typed parameters with no value instead
        /// of sending the empty or zero values themselves.
        /// </summary>
        public static void DeleteScormDataPhysical(Guid theme_id, int user_id)
        {
            var parameters = new List<SqlParameter>
                {
                   theme_id != Guid.Empty ? new SqlParameter("@theme_id", theme_id) : 
                                    new SqlParameter("@theme_id",SqlDbType.UniqueIdentifier),
                   user_id > 0 ? new SqlParameter("@user_id",user_id) : 
                                    new SqlParameter("@user_id",SqlDbType.Int)
                };

            var dbAccess = new Veldabex.DataAccess.DbAccess();
            try
            {
                // A non-zero return code throws DatabaseException after the connection is closed
                // in finally.
                int retCode = dbAccess.Execute("sp_DeleteScormDataPhysical", parameters);
                if (retCode != 0)
                    throw new DatabaseException("sp_DeleteScormDataPhysical", retCode);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns 0 with sessionTime set on success, the procedure's own code when it is not 0, -1
        /// when there is no row, and 5 when an exception is caught; in every case except success
        /// sessionTime stays DateTime.MinValue.
        /// </summary>
        public static int GetDateOfLastScormSession(int userId, Guid themeId, string itemId, out DateTime sessionTime)
        {
            sessionTime = DateTime.MinValue;
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@user_id", userId),
                new SqlParameter("@theme_id", themeId),
                new SqlParameter("@ref_id", itemId)
            };

            var dbAccess = new Veldabex.DataAccess.DbAccess();
            try
            {
                DataSet dataset = null;
                int retVal = dbAccess.GetDataSetRows(out dataset, "sp_GetLastScormSessionTime", parameters);
                if (retVal != 0)
                    return retVal;
                if (dataset == null || dataset.Tables == null || dataset.Tables.Count == 0 ||
                    dataset.Tables[0].Rows == null || dataset.Tables[0].Rows.Count == 0)
                    return -1;

                // SpecifyKind only labels the stored timestamp as local time and does not convert
                // its value; the TimeStamp column must arrive as a DateTime for the cast.
                sessionTime = DateTime.SpecifyKind((DateTime)dataset.Tables[0].Rows[0]["TimeStamp"], DateTimeKind.Local);
            }
            catch (Exception ex)
            {
                // handle on Caller side
                log.Warn("sp_GetLastScormSessionTime", ex);
                // Exceptions are logged and reported as code 5 so the caller can handle the
                // failure without catching.
                return 5;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            
            return 0;

        }

        /// <summary>
        /// test, if a scorm session exists for the user and item unter the use of dapper
        /// </summary>
        /// <param name="themesWithSessions">the title of the themes</param>
        public static bool DoesScormSessionExistForUserAndItem(int userId, Guid itemId, out List<string> themesWithSessions)
        {
            // Dapper builds @userId and @itemId from the anonymous object's property names; the
            // boolean output parameter is added separately under its own name.
            var outputName = "@doesScormSessionExist";
            var parameters = new DynamicParameters(new { userId, itemId });
            parameters.Add(outputName, dbType: DbType.Boolean, direction: ParameterDirection.Output);

            // The connection is opened here and disposed by the using block on every path,
            // including exceptions from the query.
            using (var con = Veldabex.DataAccess.Database.CreateConnection())
            {
                con.Open();
                // ToList reads every row before the output parameter is read; with ADO.NET, output
                // parameters are only filled once the result set has been consumed.
                themesWithSessions = con.Query<string>("sp_DoesScormSessionExistForUserAndItem", parameters,
                    commandType: CommandType.StoredProcedure, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout)
                    .ToList();

                // Reads the boolean the procedure wrote into the output parameter;
                // themesWithSessions is already filled with the returned titles at this point.
                return parameters.Get<bool>(outputName);
            }
        }



    }
}
