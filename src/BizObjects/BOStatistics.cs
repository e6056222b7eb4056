/*
 * Reads report and statistics data, almost entirely by building SqlParameter lists and calling
 * stored procedures or SQL functions through DbAccess or a Dapper connection. Results come back as
 * the first result table, a single row, a QueryResult wrapper or a scalar. Most methods share one
 * shape: collect parameters, run the procedure, check the return code where one is requested, copy
 * output or total-count values back to ref/out arguments or the Paging object, and release the
 * connection in a finally block or using statement. Many overloads only normalise inputs
 * (splitting comma-separated id strings, mapping -1, Guid.Empty or null to typed null parameters)
 * and forward to one full method. BuildChapterView differs: it walks a hierarchical course table
 * in memory, writes averages and indented HTML titles into its rows, and reports the deepest level
 * reached.
 */
namespace Veldabex.BizObjects
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Runtime.InteropServices;


    using WELRODOR.Utils;

    using Veldabex.Core.Enums;
    using Veldabex.Core.Enums.Filtering;
    using Veldabex.Core.DTO;
    using Veldabex.Core.DTO.Filters;
    using Veldabex.BizObjects.DTO;
    using Veldabex.BizObjects.DRO;
    using Veldabex.BizObjects.Exceptions;
    using Veldabex.DataAccess;

    using static WELRODOR.Utils.CommonHelper;
    using Dapper;

    /// <summary>
    ///Zustaendig fuer alle Lesezugriffe fuer Reports.
    /// </summary>
    [ComVisible(true)]
    public class BOStatistics
    {
        /// <summary>
        /// Static logger shared by every call; in this class only the exception handlers of
        /// FillThemeStructureByUser and the paged GetUsersTestAssigned overload write to it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOStatistics));
        #region Enums
        // In zukunft auch fuer org-units zu verwenden
        [Serializable]
        public enum ListFilterMode
        {
            /// <summary>
            /// organisationunit is pinned to 0 and targetgroup follows as 1, so inserting or
            /// reordering members would change the numeric value that targetgroup carries.
            /// </summary>
            organisationunit = 0,
            targetgroup
        }
        #endregion

        /// <summary>
        /// Runs the recursive Calculate pass over the first table of the set, changing its rows in
        /// place, and returns the deepest nesting level entered, with top-level rows at level 0. A
        /// null set returns 0 without touching anything. Example: if a root row has children,
        /// Calculate is entered at level 1; if one of those children has children of its own, level
        /// 2 is entered, so the return value is 2.
        /// </summary>
        public static int BuildChapterView(DataSet ds)
        {
            if (ds == null)
                return 0;
            // deep is raised by Calculate whenever it enters a deeper level; currentLineInTable is
            // the single cursor that every recursion level advances through the same row
            // collection.
            int deep = 0;
            int currentLineInTable = 0;
            // Starting with parent id "" and level 0 makes top-level rows those whose parent_id is
            // empty or DBNull, since DBNull.ToString() also gives an empty string. The two
            // averages Calculate returns for the top level are discarded here; only the rows and
            // deep are kept.
            Calculate(ds.Tables[0].Rows, ref currentLineInTable, "", 0, ref deep);
            return deep;
        }
        /// <summary>
        /// Consumes the consecutive run of rows from currentRow that share parentId, recursing into
        /// each row that reports visible children. It returns two values: [0] the mean completion,
        /// where each leaf counts 0 or 100 and each container counts its own children's mean, and
        /// [1] the mean task result over exam and exercise leaves, or -1 when the subtree has none.
        /// Rows must be in depth-first order with each parent directly followed by its descendants,
        /// because the loop stops at the first row whose parent_id differs and hands control back
        /// to the caller at the advanced cursor.
        /// </summary>
        private static double[] Calculate(DataRowCollection dr, ref int currentRow, string parentId, int level, ref int deep)
        {
            // res[0] accumulates completion and res[1] accumulates task results; both are turned
            // into averages only after the loop ends.
            double[] res = new double[2];
            res[0] = 0;
            res[1] = 0;

            // count counts every sibling in the run and divides res[0]; count2 counts only
            // siblings that contributed a task result and divides res[1], so branches without
            // exams or exercises do not pull the task average toward zero.
            int count = 0, count2 = 0;
            // deep records the maximum level entered, even when the run at this level turns out to
            // be empty.
            if (level > deep)
                deep = level;
            // The bounds check must come first so dr[currentRow] is never read past the last row.
            // parent_id is compared in string form, so a child's parent_id must format exactly
            // like the parent's ItemId.
            while (currentRow < dr.Count && dr[currentRow]["parent_id"].ToString() == parentId)
            {
                count++;
                // next starts just after the current row. For a container, the recursive call
                // moves it past the whole subtree, so this loop resumes at the next sibling and
                // never revisits descendants that have already been processed.
                int next = currentRow + 1;
                DataRow row = dr[currentRow];
                // Unboxing to int requires the column to hold an Int32; any other boxed type,
                // DBNull included, throws InvalidCastException.
                if ((int)row["countVisibleChildren"] > 0)
                {
                    // The child run is selected by this row's ItemId one level deeper. The
                    // recursive call shares deep and advances next.
                    double[] childRes = Calculate(dr, ref next, row["ItemId"].ToString(), level + 1, ref deep);
                    // A container's bearbeitet and aufgaben are overwritten with its children's
                    // averages, so a container with no task leaves below it stores -1 in aufgaben.
                    row["bearbeitet"] = childRes[0];
                    row["aufgaben"] = childRes[1];
                    // A container counts as one sibling, weighted like a leaf no matter how many
                    // children it has. Example: sibling A is a container whose children average
                    // 50, and sibling B is a completed leaf worth 100; the parent gets (50 + 100)
                    // / 2 = 75.
                    res[0] += childRes[0];
                    // A negative child task average means there are no exam or exercise leaves
                    // below, so that container is left out of both the task sum and count2.
                    if (childRes[1] >= 0)
                    {
                        res[1] += childRes[1];
                        count2++;
                    }
                    // Top-level containers get an empty title, while nested containers and all
                    // leaves get their HTML-encoded title wrapped in an indented div.
                    if (parentId == "")
                        row["title"] = "";
                    else
                        row["title"] = string.Format("<div id='test' style='margin-left:{0};' >{1}</div>", level * 20, System.Net.WebUtility.HtmlEncode(dr[currentRow]["title"].ToString()));
                }
                else
                {
                    // Only the exact string "completed" counts as done (100). Any other status,
                    // including DBNull, which formats as an empty string, counts as 0.
                    double dur = row["status"].ToString() == "completed" ? 100 : 0;
                    // The leaf's own completion value is written back so the row shows 0 or 100
                    // next to its parent's average.
                    dr[currentRow]["bearbeitet"] = dur;
                    res[0] += dur;
                    // The type is lowercased and written back, so after this pass every leaf holds
                    // the lowercase form used in the comparison below.
                    string type = row["LearningResourceType"].ToString().ToLower();
                    row["LearningResourceType"] = type;
                    // Only exam and exercise leaves take part in the task average. Other leaves
                    // keep whatever aufgaben value they had and add nothing to count2.
                    if (type.Equals("exam") || type.Equals("exercise"))
                    {
                        double result = 0;
                        // The result is pass or fail: a score at or above masteryScore gives 100,
                        // anything lower gives 0. Example: score 0.8 with masteryScore 0.8 gives
                        // 100; score 0.79 gives 0. Both columns must hold boxed doubles for these
                        // casts to succeed.
                        if ((double) row["score"] >= (double) row["masteryScore"])
                            result = 100;

                        row["aufgaben"] = result;
                        res[1] += result;
                        count2++;
                    }
                    // The indent is level * 20; for example, a leaf at level 2 gets
                    // margin-left:40. HtmlEncode keeps characters such as < and & in the title
                    // from being read as markup inside the div.
                    row["title"] = string.Format("<div id='test' style='margin-left:{0};' >{1}</div>", level * 20, System.Net.WebUtility.HtmlEncode(dr[currentRow]["title"].ToString()));
                }
                // Moves the shared cursor past this row and, for a container, past all of its
                // descendants that the recursive call consumed.
                currentRow = next;
            }
            // When no row matched parentId, count is 0 and res[0] stays 0, so there is no division
            // by zero.
            if (count != 0)
                res[0] /= count;
            // Example: three task leaves with results 100, 0 and 100 give 200 / 3 ≈ 66.7. A run
            // without task leaves returns -1, which the caller reads as "no tasks" rather than as
            // a score.
            if (count2 > 0)
                res[1] /= count2;
            else
                res[1] = -1;

            return res;
        }

        /// <summary>
        /// Overload without a date range: forwards both dates as null, which become typed DateTime
        /// parameters without a value.
        /// </summary>
        public static DataTable SelectThemeStats(Guid mandator_id, string targetGroupId)
        {
            return SelectThemeStats(mandator_id, targetGroupId, null, null);
        }

        /// <summary>
        /// Runs sp_StatisticsGetThemeStats for one mandator, optionally narrowed to target groups
        /// and a date range. It returns the first table on return code 0 and null on return code 2.
        /// It throws DatabaseException for any other code, and also for code 0 without any table.
        /// </summary>
        public static DataTable SelectThemeStats(Guid mandator_id, string targetGroupId, DateTime? _startDate, DateTime? _endDate)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));

            var targetGroupIds = new List<int>();
            // targetGroupId must not be null, because Length is read directly. An empty string or
            // exactly "-1" means no filter and leaves the list empty. Otherwise every
            // comma-separated entry must parse as an int. Example: "3,7" sends [3, 7], while
            // "3,,7" throws FormatException on the empty entry.
            if (targetGroupId.Length > 0 && !targetGroupId.Equals("-1"))
            {
                targetGroupIds.AddRange(targetGroupId.Split(',').Select(id => Convert.ToInt32(id)));
            }
            // The list is added whether or not it has entries, so the no-filter case reaches the
            // procedure as an empty list.
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));

            // A missing date is sent as a DateTime-typed parameter with no value set, so the
            // parameter is always present.
            sqlParameters.Add(_startDate.HasValue ? new SqlParameter("@startDate", _startDate.Value) : new SqlParameter("@startDate", System.Data.SqlDbType.DateTime));
            sqlParameters.Add(_endDate.HasValue ? new SqlParameter("@endDate", _endDate.Value) : new SqlParameter("@endDate", System.Data.SqlDbType.DateTime));


            // A new DbAccess is created for each call. The finally block closes it on every exit
            // path, including the DatabaseException thrown below.
            DbAccess msdb = new DbAccess();
            DataSet ds = null;
            try
            {
                int rc = msdb.GetDataSetRows(out ds, "sp_StatisticsGetThemeStats", sqlParameters);

                // A return code of 0 with no tables falls through to the final branch and throws,
                // as does any code other than 0 or 2.
                if (rc == 0 /*success*/ && ds.Tables.Count > 0)
                    return ds.Tables[0];
                else if (rc == 2 /*no data*/)
                    return null;
                else
                    throw new DatabaseException("sp_StatisticsGetThemeStats", rc);
            }
            finally
            {
                // The table reference for the return value is taken before this disposal runs.
                if (ds != null)
                    ds.Dispose();
                msdb.CloseConnection();
            }
        }
        /// <summary>
        /// Target-group variant of SelectThemeStats against sp_StatisticsGetThemeStatsTG, without a
        /// date range. Return-code handling is the same: the first table on 0, null on 2, and
        /// DatabaseException otherwise.
        /// </summary>
        public static DataTable SelectThemeStatsTG(Guid mandator_id, string targetGroupIds)
        {
            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
           
            List<int> targetGroupList = new List<int>();
            // A null or empty string sends an empty list. Unlike SelectThemeStats, "-1" is not
            // special here and is parsed as the id -1.
            if (!string.IsNullOrEmpty(targetGroupIds))
            {
                targetGroupList = targetGroupIds.Split(',').Select(targetGroup => Convert.ToInt32(targetGroup)).ToList();
            }
            sqlParameters.Add(DbUtil.Param("@targetGroup_ids", targetGroupList));


            DbAccess msdb = new DbAccess();
            DataSet ds = null;
            try
            {
                int rc = msdb.GetDataSetRows(out ds, "sp_StatisticsGetThemeStatsTG", sqlParameters);

                if (rc == 0 /*success*/ && ds.Tables.Count > 0)
                    return ds.Tables[0];
                else if (rc == 2 /*no data*/)
                    return null;
                else
                    throw new DatabaseException("sp_StatisticsGetThemeStatsTG", rc);
            }
            finally
            {
                if (ds != null)
                    ds.Dispose();
                msdb.CloseConnection();
            }
        }

        /// <summary>
        /// Calls sp_StatsGetLearningStatusTgLpTest for a mandator and language. Any non-zero return
        /// code throws DatabaseException; otherwise the first table is returned.
        /// </summary>
        public static DataTable GetLearningStatusTgLpTest(Guid mandator_id, string targetGroupIDs, int language_id)
        {
            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            // The targetGroupIDs string is passed through unparsed as the @user_id_list value.
            sqlParameters.Add(new SqlParameter("@user_id_list", targetGroupIDs));
            sqlParameters.Add(new SqlParameter("@language_id", language_id));

            DbAccess dBAcess = new DbAccess();
            dBAcess.CommandTimeout = 30; // this stored procedure requires more time than default VIAC-1621
            try
            {
                DataSet ds;
                int rc = dBAcess.GetDataSetRows(out ds, "sp_StatsGetLearningStatusTgLpTest", sqlParameters);
                if (rc != 0)
                    throw new DatabaseException("sp_StatsGetLearningStatusTgLpTest", rc);

                return ds.Tables[0];
            }
            finally
            {
                // Runs whether the query succeeded or threw, so the connection is closed before a
                // DatabaseException leaves the method.
                dBAcess.CloseConnection();
            }
        }

        // Get the course overview for the passed education offering.
        public static DataTable GetEvaluationCurriculumOverview(Guid mandator_id,
                                                        Guid eduOffer_id,
                                                        Guid module_id,
                                                        List<Guid> orgUnitIds,
                                                        bool includeOnlyOULeafManagers,
                                                        List<int> targetGroupIds,
                                                        DateTime? dateRangeStart,
                                                        DateTime? dateRangeEnd, 
                                                        int language_id,
                                                        AppUser user, 
                                                        int PageIndex, 
                                                        int? RecordsPerPage, 
                                                        ref int RecordsInDatabase, 
                                                        bool doUpdateCachedValues)
        {
            // user is required: its UserId is sent as the current user, and its functions decide
            // whether the target-group-manager parameter is added. The method returns the first
            // table of sp_StatisticsGetEvaluationCurriculum and writes the overall match count
            // into RecordsInDatabase.
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            string storedProc = "sp_StatisticsGetEvaluationCurriculum";
            DbAccess msdb = new DbAccess();
            
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = user.UserId });
            sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            // Guid.Empty means no module filter, so @module_id is left out entirely rather than
            // sent with an empty value.
            if (module_id != Guid.Empty)
                sqlParameters.Add(new SqlParameter("@module_id", module_id));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            // An open date bound is expressed by omitting the parameter, whereas SelectThemeStats
            // sends a DateTime-typed parameter without a value.
            if (dateRangeStart.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeStart", dateRangeStart.Value));
            if (dateRangeEnd.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeEnd", dateRangeEnd.Value));
            // A user without FcnIsAuthorizedForAllTGs has their own id added as @tgm_user_id; for
            // a user with that function, the parameter is not sent at all.
            if (!user.HasFunction(Function.FcnIsAuthorizedForAllTGs))
                sqlParameters.Add(new SqlParameter("@tgm_user_id", user.UserId));
            sqlParameters.Add(new SqlParameter("@language_id", language_id));
            sqlParameters.Add(new SqlParameter("@PageIndex", PageIndex));
            // RecordsPerPage is nullable and is boxed as-is into the parameter value.
            sqlParameters.Add(new SqlParameter("@RecordsPerPage", RecordsPerPage));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            // A fixed @createdReason_id of 6 is always sent by this report;
            // FillUsersWithModuleStatus sends the same value.
            sqlParameters.Add(new SqlParameter("@createdReason_id", 6));
            sqlParameters.Add(new SqlParameter("@doUpdateCachedValues", doUpdateCachedValues));

            try
            {
                DataSet ds = null;
                int rc = msdb.GetDataSetRows(out ds, storedProc, sqlParameters);
                // Any non-zero return code throws, and the finally block still closes the
                // connection.
                if (rc != 0)
                    throw new DatabaseException(storedProc, rc);
                // A null set, or a set without tables, returns null and leaves RecordsInDatabase
                // unchanged.
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // The overall count is read from the first row's totalCount column, so
                        // that column must hold a whole number. With zero rows the caller's
                        // previous RecordsInDatabase value is kept. Example: a page of 20 rows
                        // drawn from 143 matches sets RecordsInDatabase to 143.
                        RecordsInDatabase = Int32.Parse(ds.Tables[0].Rows[0]["totalCount"].ToString());
                    }
                    return ds.Tables[0];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        // Get the summary for all of the courses in the passed education offering.
        public static DataTable GetEvaluationCurriculumEduOfferSummary(int currentUserId,
                                                                       Guid mandator_id,
                                                                       Guid eduOffer_id,
                                                                       List<Guid> orgUnitIds,
                                                                       bool includeOnlyOULeafManagers,
                                                                       List<int> targetGroupIds,
                                                                       DateTime? dateRangeStart,
                                                                       DateTime? dateRangeEnd)
        {
            // Runs sp_StatisticsGetEvaluationEduOfferSummary and returns its first table directly,
            // without checking a return code. Any exception from the call propagates after the
            // finally block closes the connection.
            DbAccess msdb = new DbAccess();

            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            // Date bounds are added only when they have a value; an absent bound is simply left
            // out of the call.
            if (dateRangeStart.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeStart", dateRangeStart.Value));
            if (dateRangeEnd.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeEnd", dateRangeEnd.Value));

            try
            {
                return msdb.GetDataSetRows("sp_StatisticsGetEvaluationEduOfferSummary", sqlParameters).Tables[0];
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        // Get the module summary for a particular module.
        public static DataTable GetEvaluationCurriculumModuleSummary(int current_user_id,
                                                                     Guid mandator_id,
                                                                     Guid module_id,
                                                                     Guid eduOffer_id,
                                                                     List<Guid> orgUnitIds,
                                                                     bool includeOnlyOULeafManagers,
                                                                     List<int> targetGroupIds,
                                                                     DateTime? dateRangeStart,
                                                                     DateTime? dateRangeEnd)
        {
            // Module-level counterpart of the offering summary. It uses the same parameters plus
            // @module_id, which is always sent, even for Guid.Empty, and it returns the first
            // table of sp_StatisticsGetEvaluationModuleSummary.
            DbAccess msdb = new DbAccess();

            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = current_user_id });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            sqlParameters.Add(new SqlParameter("@module_id", module_id));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            if (dateRangeStart.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeStart", dateRangeStart.Value));
            if (dateRangeEnd.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeEnd", dateRangeEnd.Value));

            try
            {
                return msdb.GetDataSetRows("sp_StatisticsGetEvaluationModuleSummary", sqlParameters).Tables[0];
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        // Get the course status for a particular course.
        public static DataRow GetEvaluationCurriculumDetails(int? targetGroup_id,
                                                             Guid eduOffer_id,
                                                             Guid theme_id,
                                                             DateTime? dateRangeStart,
                                                             DateTime? dateRangeEnd)
        {
            // Fetches one status row for a single course within an offering. The target group and
            // date bounds are optional and are omitted when null.
            DbAccess msdb = new DbAccess();

            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            sqlParameters.Add(new SqlParameter("@theme_id", theme_id));
            
            if (targetGroup_id.HasValue)
                sqlParameters.Add(new SqlParameter("@targetGroup_id", targetGroup_id.Value));
            if (dateRangeStart.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeStart", dateRangeStart.Value));
            if (dateRangeEnd.HasValue)
                sqlParameters.Add(new SqlParameter("@dateRangeEnd", dateRangeEnd.Value));

            try
            {
                DataTable dt = msdb.GetDataSetRows("sp_StatisticsGetEvaluationCurriculumDetails", sqlParameters).Tables[0];
                // An empty result yields null rather than an empty row, so callers must check for
                // null before reading columns.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return dt.Rows[0];
                else
                    return null;
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        /// <summary>
        /// Loads sp_StatisticsGetExtendedCourseStructureForUser for one course and user and returns
        /// the whole DataSet. Any exception is caught without logging and becomes a null result.
        /// The connection is closed only if DbAccess was actually constructed.
        /// </summary>
        public static DataSet FillThemes(
           Guid uidCourseID,
           int UserID,
           Guid Lehrgang
           )
        {
            DbAccess msdb = null;
            DataSet ds = null;
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.Add(new SqlParameter("@uidCourse", uidCourseID));
                sqlParameters.Add(new SqlParameter("@intUserID", UserID));
                // DbAccess is created only after the parameter list is built, so an exception
                // before this line leaves msdb null and the finally block skips CloseConnection.
                msdb = new DbAccess();
                ds = msdb.GetDataSetRows("sp_StatisticsGetExtendedCourseStructureForUser", sqlParameters);
            }
            catch
            {

                // On failure, any set already obtained is disposed and cleared, so a failed call
                // returns null.
                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            finally
            {
                if (msdb != null)
                    msdb.CloseConnection();
            }
            return ds;
        }

        /// <summary>
        /// Returns the education offerings for a target group from
        /// sp_StatisticsGetEducationOfferings. As in FillThemes, any error is swallowed and yields
        /// null.
        /// </summary>
        public static DataSet FillBildungsangebote(
           int TargetGroup
           )
        {
            DbAccess msdb = null;
            DataSet ds = null;
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.Add(new SqlParameter("@intTargetGroup", TargetGroup));
                msdb = new DbAccess();
                ds = msdb.GetDataSetRows("sp_StatisticsGetEducationOfferings", sqlParameters);
            }
            catch
            {

                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            finally
            {
                if (msdb != null)
                    msdb.CloseConnection();
            }
            return ds;
        }

        /// <summary>
        /// Fills the educational offerings/bildungsangebote to which a user has relation
        /// </summary>
        /// <param name="TargetGroup">Id of the target group of the user</param>
        /// <param name="userId">Id of the user</param>
        /// <returns>DataSet</returns>
        public static DataSet FillBildungsangeboteByUser(int TargetGroup, int userId)
        {
            // Calls the same procedure as FillBildungsangebote. The only difference is the added
            // @intUserID, which the procedure receives alongside the target group.
            DbAccess msdb = null;
            DataSet ds = null;
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.Add(new SqlParameter("@intTargetGroup", TargetGroup));
                sqlParameters.Add(new SqlParameter("@intUserID", userId));
                msdb = new DbAccess();
                ds = msdb.GetDataSetRows("sp_StatisticsGetEducationOfferings", sqlParameters);
            }
            catch
            {

                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            finally
            {
                if (msdb != null)
                    msdb.CloseConnection();
            }
            return ds;
        }

        public static DataSet FillUser(
           int TargetGroup,
           string SearchString
           )
        {
            // Searches the users of a target group via sp_StatisticsGetUsersForTargetGroup,
            // passing SearchString unchanged; any failure returns null.
            DbAccess msdb = null;
            DataSet ds = null;
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.Add(new SqlParameter("@intTargetGroup", TargetGroup));
                sqlParameters.Add(new SqlParameter("@vchSearchString", SearchString));
                msdb = new DbAccess();
                ds = msdb.GetDataSetRows("sp_StatisticsGetUsersForTargetGroup", sqlParameters);
            }
            catch
            {

                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            finally
            {
                if (msdb != null)
                    msdb.CloseConnection();
            }
            return ds;
        }

        /// <summary>
        /// Shortest overload: no second target group, no offering and no user restriction.
        /// </summary>
        public static DataSet FillTargetGroups(int minUsersInTargetGroup, Guid mandator_id)
        {
            return FillTargetGroups(minUsersInTargetGroup, mandator_id, null);
        }
        /// <summary>
        /// The argument order swaps here: the full overload takes mandator_id first and
        /// minUsersInTargetGroup second.
        /// </summary>
        public static DataSet FillTargetGroups(int minUsersInTargetGroup, Guid mandator_id, int? secondTargetGroup_id)
        {
            return FillTargetGroups(mandator_id, minUsersInTargetGroup, secondTargetGroup_id, null, null);
        }

        /// <summary>
        /// Builds the filter for sp_GetTargetGroupsForSCORM and returns the whole DataSet without
        /// checking a return code. Optional inputs that do not apply are omitted rather than sent
        /// as typed nulls, so the procedure receives only the filters in use.
        /// </summary>
        public static DataSet FillTargetGroups(Guid? mandator_id, int minUsersInTargetGroup, int? secondTargetGroup_id, Guid? eduOffer_id, AppUser user)
        {
            DbAccess msdb = new DbAccess();
            // The mandator filter is added only when the id has a value other than Guid.Empty.
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            //-- Userzahl pro Zielgruppe einschränken
            if (mandator_id != null & mandator_id != Guid.Empty)
                sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            // minUsersInTargetGroup is always sent. The secondTargetGroup_id filter that follows
            // is skipped for null or -1.
            sqlParameters.Add(new SqlParameter("@minUsersInTargetGroup", minUsersInTargetGroup));
            // targetGroupInclude (to filter target groups as demanded in problem:61950 and feature: 99625)
            if (secondTargetGroup_id != null && secondTargetGroup_id != -1)
                sqlParameters.Add(new SqlParameter("@targetGroup_id", secondTargetGroup_id.Value));
            // A null user means no target-group-manager parameter at all. A non-null user without
            // FcnIsAuthorizedForAllTGs adds their id as @tgm_user_id.
            if (user != null && !user.HasFunction(Function.FcnIsAuthorizedForAllTGs))
                sqlParameters.Add(new SqlParameter("@tgm_user_id", user.UserId));
            // eduOffer_id is sent whenever it has a value, including Guid.Empty.
            if(eduOffer_id != null)
                sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id.Value));

            try
            {
                return msdb.GetDataSetRows("sp_GetTargetGroupsForSCORM", sqlParameters);
            }
            finally
            {
                msdb.CloseConnection();
            }
        }
        /// <summary>
        /// Returns the modules and themes for the given target groups and org units from
        /// sp_StatisticsGetModulesThemes, and reports the procedure's user count through
        /// usersCount. The incoming usersCount is the starting value of an input/output parameter.
        /// It is overwritten only after a return code of 0; a non-zero code throws
        /// DatabaseException first.
        /// </summary>
        public static DataTable FillModulesAndThemesByTargetGroups(
            int currentUserId,
            Guid mandator_id,
            int user_id,
            List<int> targetGroupIDList,
            List<Guid> orgUnitIds,
            bool includeOnlyOULeafManagers,
            ref int usersCount,
            bool allUsersInZielgruppe,
            bool isAuthorizedForAllTgsContent
        )
        {
#region Parameter
            string storedProc = "sp_StatisticsGetModulesThemes";

            DbAccess msdb = new DbAccess();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            // A user_id of -1 means no single user and is sent as an Int-typed parameter without a
            // value; any other id is sent as given.
            sqlParameters.Add(-1 != user_id ? new SqlParameter("@user_id", user_id) : new SqlParameter("@user_id", SqlDbType.Int));
            sqlParameters.Add(DbUtil.Param("@targetGroupList", targetGroupIDList));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            // InputOutput lets the procedure both read the caller's starting value and return the
            // count. The parameter object is kept in usersCountVar so its Value can be read back
            // after execution.
            SqlParameter usersCountVar = new SqlParameter("@usersCount", usersCount);
            usersCountVar.Direction = ParameterDirection.InputOutput;
            sqlParameters.Add(usersCountVar);
            //if current user has a TG managers role, filter should be same as User rights
            if (allUsersInZielgruppe)
                sqlParameters.Add(new SqlParameter("@allUsersInZielgruppe", 1));
            else
                sqlParameters.Add(new SqlParameter("@allUsersInZielgruppe", 0));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            sqlParameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
#endregion Parameter

            DataSet ds = null;
            try
            {
                int rc = msdb.GetDataSetRows(out ds, storedProc, sqlParameters);
                if (rc != 0)
                    throw new DatabaseException(storedProc, rc);
                // The output is parsed from its string form, so it must come back as a whole
                // number. usersCount is updated only after the return-code check has passed.
                usersCount = int.Parse(usersCountVar.Value.ToString());
                return ds.Tables[0];
            }
            finally
            {
                msdb.CloseConnection();
                if (ds != null)
                    ds.Dispose();
            }
        }

        /// <summary>
        /// Lists themes with their users from sp_StatisticsGetThemesUsers. The result can be
        /// narrowed to one theme, filtered by a split user search pattern and sorted in either
        /// direction. A non-zero return code throws DatabaseException.
        /// </summary>
        public static DataTable FillThemesAndUsers(Guid mandator_id, Guid? singleTheme_id, string userFilter, bool sortAscending, AppUser user)
        {
            // DbUtil.SplitSeachPattern turns the free-text filter into two parts, which are sent
            // as @pattern1 and @pattern2.
            var patterns = DbUtil.SplitSeachPattern(userFilter, true);
            string storedProc = "sp_StatisticsGetThemesUsers";

            // sortAscending maps to 0 and descending to 1. A missing single theme becomes a
            // UniqueIdentifier-typed parameter without a value.
            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter ("@current_user_id", System.Data.SqlDbType.Int) 
                {
                    // user must be non-null, because its UserId is read here while the list is
                    // being built.
                    Value = user.UserId
                },
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@pattern1", System.Data.SqlDbType.NVarChar) { Value  = patterns.Item1 },
                new SqlParameter("@pattern2", System.Data.SqlDbType.NVarChar) { Value = patterns.Item2 },
                new SqlParameter("@sortOrder", sortAscending ? 0 : 1),
                singleTheme_id.HasValue ? new SqlParameter("@singleTheme_id", singleTheme_id) : new SqlParameter("@singleTheme_id", SqlDbType.UniqueIdentifier),
                (user != null && !user.HasFunction(Function.FcnIsAuthorizedForAllTGs)) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int)
            };

            
            DbAccess msdb = new DbAccess();
            DataSet ds = null;
            try
            {
                int rc = msdb.GetDataSetRows(out ds, storedProc, sqlParameters);
                if (rc != 0)
                    throw new DatabaseException(storedProc, rc);

                return ds.Tables[0];
            }
            finally
            {
                msdb.CloseConnection();
                if (ds != null)
                    ds.Dispose();
            }
        }

        /// <summary>
        /// Two-target-group form: it passes no id list, no org units, no theme, test or module, and
        /// allWithData true.
        /// </summary>
        public static DataTable FillUsersByTargetGroups(int currentUserId, 
                                                        Guid mandator_id, 
                                                        int targetGroup1_id, 
                                                        int targetGroup2_id)
        {
            return FillUsersByTargetGroups(currentUserId, 
                                           mandator_id, 
                                           targetGroup1_id, 
                                           targetGroup2_id, 
                                           null, // targetGroupIDList, 
                                           null, // orgUnitIds,
                                           false, // includeOnlyOULeafManagers,
                                           null, // theme_id,
                                           null, // test_id,
                                           null, // module_id
                                           true
                                          );
        }

        /// <summary>
        /// Accepts the target groups as a comma-separated string, parses them into a list and
        /// forwards with both single-group ids null.
        /// </summary>
        public static DataTable FillUsersByTargetGroups(int currentUserId,
                                                        Guid mandator_id,
                                                        string targetGroupList)
        {
            List<int> targetGroupIDList = new List<int>();
            // A null or empty string gives an empty list. Otherwise each entry must be an integer:
            // "4,9" becomes [4, 9], while a trailing comma leaves an empty entry that throws
            // FormatException.
            if (!string.IsNullOrEmpty(targetGroupList))
            {
                targetGroupIDList = targetGroupList.Split(',')
                                                   .Select(targetGroup => Convert.ToInt32(targetGroup))
                                                   .ToList();
            }

            return FillUsersByTargetGroups(currentUserId,
                                           mandator_id,
                                           null, // targetGroup1_id,
                                           null, // targetGroup2_id,
                                           targetGroupIDList,
                                           null, // orgUnitIds,
                                           false, // includeOnlyOULeafManagers,
                                           null, // theme_id,
                                           null, // test_id,
                                           null, // module_id
                                           true
                                          );
        }

        /// <summary>
        /// Same as the two-group form, but it also forwards a theme filter and a test filter.
        /// </summary>
        public static DataTable FillUsersByTargetGroups(int currentUserId,
                                                        Guid mandator_id,
                                                        int? targetGroup1_id,
                                                        int? targetGroup2_id,
                                                        Guid? theme_id,
                                                        Guid? test_id)
        {
            return FillUsersByTargetGroups(currentUserId,
                                           mandator_id,
                                           targetGroup1_id,
                                           targetGroup2_id,
                                           null, // targetGroupIDList, 
                                           null, // orgUnitIds,
                                           false, // includeOnlyOULeafManagers,
                                           theme_id,
                                           test_id,
                                           null, // module_id
                                           true
                                          );
        }

        /// <summary>
        /// String-list form with theme and test filters; parsing follows the same rules as the
        /// other string overload.
        /// </summary>
        public static DataTable FillUsersByTargetGroups(int currentUserId,
                                                        Guid mandator_id,
                                                        string targetGroupList,
                                                        Guid? theme_id,
                                                        Guid? test_id)
        {
            List<int> targetGroupIDList = new List<int>();
            if (!string.IsNullOrEmpty(targetGroupList))
            {
                targetGroupIDList = targetGroupList.Split(',')
                                                   .Select(targetGroup => Convert.ToInt32(targetGroup))
                                                   .ToList();
            }

            return FillUsersByTargetGroups(currentUserId,
                                           mandator_id,
                                           null, // targetGroup1_id,
                                           null, // targetGroup2_id,
                                           targetGroupIDList,
                                           null, // orgUnitIds,
                                           false, // includeOnlyOULeafManagers,
                                           theme_id,
                                           test_id,
                                           null, // module_id
                                           true
                                          );
        }

        /// <summary>
        /// The only entry point that lets the caller choose allWithData. theme_id is non-nullable
        /// here, but the full overload still maps Guid.Empty to a parameter without a value.
        /// </summary>
        public static DataTable FillUsersByTargetGroupList(int currentUserId,
                                                           Guid mandator_id,
                                                           string targetGroupList,
                                                           Guid theme_id,
                                                           bool allWithData)
        {
            List<int> targetGroupIDList = new List<int>();
            if (!string.IsNullOrEmpty(targetGroupList))
            {
                targetGroupIDList = targetGroupList.Split(',')
                                                   .Select(targetGroup => Convert.ToInt32(targetGroup))
                                                   .ToList();
            }

            return FillUsersByTargetGroups(currentUserId,
                                           mandator_id,
                                           null, // targetGroup1_id,
                                           null, // targetGroup2_id,
                                           targetGroupIDList,
                                           null, // orgUnitIds,
                                           false, // includeOnlyOULeafManagers,
                                           theme_id,
                                           null, // test_id,
                                           null,  // module_id
                                           allWithData
                                          );
        }

        /// <summary>
        /// The full form that every FillUsersByTargetGroups overload and FillUsersByTargetGroupList
        /// reach. It turns sentinel values into typed parameters without a value, runs
        /// sp_StatisticsGetUsersByZielgruppe and returns the first table. A non-zero return code
        /// throws DatabaseException.
        /// </summary>
        public static DataTable FillUsersByTargetGroups(int currentUserId,
                                                        Guid mandator_id,
                                                        int? targetGroup1_id,
                                                        int? targetGroup2_id,
                                                        List<int> targetGroupIDList,
                                                        List<Guid> orgUnitIds,
                                                        bool includeOnlyOULeafManagers,
                                                        Guid? theme_id,
                                                        Guid? test_id,
                                                        Guid? module_id,
                                                        bool allWithData)
        {
            string storedProc = "sp_StatisticsGetUsersByZielgruppe";
            DbAccess msdb = new DbAccess();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            // A target-group id of null or -1 is sent as an Int-typed parameter without a value.
            // Example: targetGroup1_id 5 is sent as 5, while -1 is sent with no value.
            sqlParameters.Add((targetGroup1_id.HasValue && -1 != targetGroup1_id) ? new SqlParameter("@targetGroup1_id", targetGroup1_id) : new SqlParameter("@targetGroup1_id", SqlDbType.Int));
            sqlParameters.Add((targetGroup2_id.HasValue && -1 != targetGroup2_id) ? new SqlParameter("@targetGroup2_id", targetGroup2_id) : new SqlParameter("@targetGroup2_id", SqlDbType.Int));
            sqlParameters.Add(DbUtil.Param("@targetGroupList", targetGroupIDList));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            // Theme and test ids that are null or Guid.Empty likewise become
            // UniqueIdentifier-typed parameters without a value.
            sqlParameters.Add((theme_id.HasValue && Guid.Empty != theme_id) ? new SqlParameter("@theme_id", theme_id.Value) : new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier));
            sqlParameters.Add((test_id.HasValue && Guid.Empty != test_id) ? new SqlParameter("@test_id", test_id.Value) : new SqlParameter("@test_id", SqlDbType.UniqueIdentifier));
            // module_id has no sentinel mapping and is passed exactly as given, null included.
            sqlParameters.Add(new SqlParameter("@module_id", module_id));
            // allWithData is sent as the integer 1 or 0 rather than as a bool.
            sqlParameters.Add(new SqlParameter("@allWithData", allWithData ? 1 : 0));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            
            DataSet ds = null;
            try
            {
                int rc = msdb.GetDataSetRows(out ds, storedProc, sqlParameters);
                if (rc != 0)
                    throw new DatabaseException(storedProc, rc);
                return ds.Tables[0];
            }
            finally
            {
                msdb.CloseConnection();
                // The connection is closed first; the set is disposed afterwards on every path.
                if (ds != null) ds.Dispose();
            }
        }

        #region Learning Progress Queries
        public static DataTable FillUsersWithModuleStatus(int currentUserId,
                                                          Guid mandator_id,
                                                          List<Guid> orgUnitIds,
                                                          bool includeOnlyOULeafManagers,
                                                          List<int> targetGroupIds,
                                                          Guid eduOffer_id,
                                                          Guid module_id,
                                                          int PageIndex,
                                                          int? RecordsPerPage,
                                                          ref int RecordsInDatabase)
        {
            // Pages users with their status for one module via
            // sp_StatisticsGetUsersWithModuleStatus. The overall count is copied from the first
            // row's totalCount into RecordsInDatabase; with no rows the caller's value is kept.
            string storedProc = "sp_StatisticsGetUsersWithModuleStatus";

            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            // The offering id is optional here: Guid.Empty leaves @eduOffer_id out, while
            // @module_id is always sent.
            if (eduOffer_id != Guid.Empty)
                sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            sqlParameters.Add(new SqlParameter("@module_id", module_id));
            sqlParameters.Add(new SqlParameter("@PageIndex", PageIndex));
            sqlParameters.Add(new SqlParameter("@RecordsPerPage", RecordsPerPage));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            sqlParameters.Add(new SqlParameter("@createdReason_id", 6));

            DbAccess msdb = new DbAccess();
            DataSet ds = null;
            try
            {
                int rc = msdb.GetDataSetRows(out ds, storedProc, sqlParameters);
                if (rc != 0)
                    throw new DatabaseException(storedProc, rc);
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        RecordsInDatabase = Int32.Parse(ds.Tables[0].Rows[0]["totalCount"].ToString());
                    }
                    return ds.Tables[0];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                msdb.CloseConnection();
                if (ds != null) ds.Dispose();
            }
        }
        public static DataTable FillUsersWithEduOfferStatus(int currentUserId,
                                                             Guid mandator_id,
                                                             List<Guid> orgUnitIds,
                                                             bool includeOnlyOULeafManagers,
                                                             List<int> targetGroupIds,
                                                             Guid eduOffer_id,
                                                             int PageIndex,
                                                             int? RecordsPerPage,
                                                             ref int RecordsInDatabase)
        {
            // Offering-level counterpart of FillUsersWithModuleStatus. It calls
            // sp_StatisticsGetUsersWithEduOfferStatus with a required offering id and a fixed
            // @createdReason_id of 5; paging and totalCount handling are the same.
            string storedProc = "sp_StatisticsGetUsersWithEduOfferStatus";

            DbAccess msdb = new DbAccess();

            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            sqlParameters.Add(new SqlParameter("@PageIndex", PageIndex));
            sqlParameters.Add(new SqlParameter("@RecordsPerPage", RecordsPerPage));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            sqlParameters.Add(new SqlParameter("@createdReason_id", 5));

            try
            {
                DataSet ds = null;
                int rc = msdb.GetDataSetRows(out ds, storedProc, sqlParameters);
                if (rc != 0)
                    throw new DatabaseException(storedProc, rc);
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // totalCount must parse as an integer; the value is read from the first
                        // row only.
                        RecordsInDatabase = Int32.Parse(ds.Tables[0].Rows[0]["totalCount"].ToString());
                    }
                    return ds.Tables[0];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        public static DataTable FillUserItemsWithStatus(Guid mandator_id, int user_id, Guid module_id, int language_id)
        {
            // Returns one user's items with status for a module and language, or null when the
            // procedure returns no table. No return code is checked.
            DbAccess msdb = new DbAccess();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(new SqlParameter("@user_id", user_id));
            sqlParameters.Add(new SqlParameter("@module_id", module_id));
            sqlParameters.Add(new SqlParameter("@language_id", language_id));

            DataSet ds = null;
            try
            {
                ds = msdb.GetDataSetRows("sp_StatisticsGetUserItemsWithStatus", sqlParameters);

                if (ds != null && ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            finally
            {
                if (ds != null)
                    ds.Dispose();
                msdb.CloseConnection();
            }

            return null;
        }

        public static DataRow FillUserCourseStatus(Guid mandator_id, int user_id, Guid theme_id)
        {
            // Returns the first status row for one user and theme, or null when no row comes back.
            // The set is disposed in finally after the row reference has been taken.
            DbAccess msdb = new DbAccess();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParameters.Add(new SqlParameter("@user_id", user_id));
            sqlParameters.Add(new SqlParameter("@theme_id", theme_id));

            DataSet ds = null;
            try
            {
                ds = msdb.GetDataSetRows("sp_StatisticsGetUserCourseStatus", sqlParameters);

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    return ds.Tables[0].Rows[0];
            }
            finally
            {
                if (ds != null)
                    ds.Dispose();
                msdb.CloseConnection();
            }

            return null;
        }

        // Get Number of Users Assigned to SCOs:
        public static int GetUserCountPerItem(
            int currentUserId,
            Guid? item_id, //either, item or theme reqd
            Guid? module_id, //either module or theme reqd
            List<Guid> orgUnitIds,
            bool includeOnlyOULeafManagers,
            List<int> targetGroupIds)

        {
            // Counts the users assigned to an item or a module via sp_GetUserCount, restricted by
            // org units and target groups. item_id and module_id are each sent only when non-null,
            // so the caller selects the scope by which one it supplies.
            DbAccess msdb = new DbAccess();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });

            if (item_id != null)
            {
                sqlParameters.Add(new SqlParameter("@item_id", item_id));
            }
            if (module_id != null)
            {
                sqlParameters.Add(new SqlParameter("@module_id", module_id));
            }

            sqlParameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            sqlParameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            try
            {
                DataTable dt = msdb.GetDataSetRows("sp_GetUserCount", sqlParameters).Tables[0];
                // The count comes from the UserCount column of the first row; Convert.ToInt32
                // accepts any numeric type the procedure returns there.
                return Convert.ToInt32(dt.Rows[0]["UserCount"]);
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        #endregion

        public static DataSet FillThemeStructure(
           int currentUserId,
           string ZielgruppeIDs,
           Guid uidCourseID
           )
        {
            // Loads course statistics for one theme via sp_StatisticsGetCourseStatistics, limited
            // to the given target groups. The user, org-unit, all-users and averaging inputs are
            // fixed at zero or empty values. Any failure is swallowed and returns null.
            DbAccess msdb = null;
            DataSet ds = null;
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
                sqlParameters.Add(new SqlParameter("@theme_id", uidCourseID));
                // Convert.ToInt32(0) yields a non-constant int, so the (string, object)
                // constructor is chosen. A bare literal 0 would convert implicitly to SqlDbType
                // and bind to the type-only overload, leaving the parameter without a value. The
                // Convert calls further down rely on the same rule.
                sqlParameters.Add(new SqlParameter("@userId", Convert.ToInt32(0)));

                List<int> targetGroupIds = new List<int>();
                if (!string.IsNullOrEmpty(ZielgruppeIDs))
                {
                    // A null or empty ZielgruppeIDs gives an empty list; otherwise each
                    // comma-separated entry must be an integer.
                    targetGroupIds = ZielgruppeIDs.Split(',')
                                                  .Select(targetGroup => Convert.ToInt32(targetGroup))
                                                  .ToList();
                }
                sqlParameters.Add(DbUtil.Param("@targetGroup_ids", targetGroupIds));
                // An empty org-unit list is always sent, so this report is never narrowed by org
                // unit.
                sqlParameters.Add(DbUtil.Param("@orgUnitIds", new List<Guid>() { }));
                sqlParameters.Add(new SqlParameter("@allUsersInZielgruppe", 0));
                sqlParameters.Add(new SqlParameter("@onlyAverage", Convert.ToInt32(0)));
                sqlParameters.Add(new SqlParameter("@courseAverage", Convert.ToDouble(0)));
                sqlParameters.Add(new SqlParameter("@exercisesAverage", Convert.ToDouble(0)));
                msdb = new DbAccess();
                ds = msdb.GetDataSetRows("sp_StatisticsGetCourseStatistics", sqlParameters);
            }
            catch
            {

                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            finally
            {
                if (msdb != null)
                    msdb.CloseConnection();
            }
            return ds;


        }

        public static DataSet FillThemeStructureByUser(
            Guid uidCourseID,
            int UserID
            )
        {
            // Uses the same procedure and parameters as FillThemes, but an exception is written to
            // the class logger at error level before null is returned.
            DbAccess msdb = null;
            DataSet ds = null;
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.Add(new SqlParameter("@uidCourse", uidCourseID));
                sqlParameters.Add(new SqlParameter("@intUserID", UserID));

                msdb = new DbAccess();
                ds = msdb.GetDataSetRows("sp_StatisticsGetExtendedCourseStructureForUser", sqlParameters);
            }
            catch (Exception exc)
            {
                log.Error("Caught exception", exc);
                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            finally
            {
                if (msdb != null)
                    msdb.CloseConnection();
            }
            return ds;
        }

        public static DataTable LearningStatusQuota(int currentUserId,
                                                    Guid mandatorId,
                                                    string filterValue,
                                                    List<Guid> organisationUnits,
                                                    bool includeOnlyOULeafManagers,
                                                    List<int> targetGroups,
                                                    BOEduOffer.CurriculumFilterType itemFilter,
                                                    int cursorPos,
                                                    int? maxRecords,
                                                    ref int maxRecordsInDatabase)
        {
            // Pages learning-status quotas via sp_StatsGetLearningStatusQuota. Empty filters are
            // omitted, paging sentinels become typed parameters without a value, and the overall
            // row count comes back through the @recordsInDatabase input/output parameter into
            // maxRecordsInDatabase.
            DbAccess msdb = new DbAccess();
            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            sqlParameters.Add(new SqlParameter("@mandator_id", mandatorId));
            // The filter enum is sent as its GetHashCode result; for an enum backed by int, that
            // is its numeric value.
            sqlParameters.Add(new SqlParameter("@itemFilter", itemFilter.GetHashCode()));

            if (!String.IsNullOrEmpty(filterValue))
                sqlParameters.Add(new SqlParameter("@filterValue", filterValue));
            // Null or empty target-group and org-unit lists are left out entirely instead of being
            // sent as empty lists.
            if (targetGroups != null && targetGroups.Count > 0)
                sqlParameters.Add(DbUtil.Param("@targetGroups", targetGroups));
            if (organisationUnits != null && organisationUnits.Count > 0)
                sqlParameters.Add(DbUtil.Param("@organisationUnits", organisationUnits));

            // A cursorPos of -1 and a maxRecords of null or -1 become Int-typed parameters without
            // a value. Example: cursorPos 40 with maxRecords 20 sends both numbers, while
            // cursorPos -1 sends no position.
            sqlParameters.Add((-1 != cursorPos) ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int));
            sqlParameters.Add((null != maxRecords && -1 != maxRecords) ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int));
            // The parameter is seeded with the caller's current count and read back after the
            // call; maxRecordsInDatabase changes only when a table is returned.
            SqlParameter recordsInDatabase = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            recordsInDatabase.Direction = ParameterDirection.InputOutput;
            sqlParameters.Add(recordsInDatabase);
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            try
            {
                DataSet ds = msdb.GetDataSetRows("sp_StatsGetLearningStatusQuota", sqlParameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // The output is parsed from its string form, so it must come back as a whole
                    // number.
                    maxRecordsInDatabase = int.Parse(recordsInDatabase.Value.ToString());
                    return ds.Tables[0];
                }
                else
                    return null;
            }
            finally
            {
                msdb.CloseConnection();
            }
        }

        public static DataTable LearningStatusQuotaDetails(int currentUserId,
                                                           Guid mandatorId,
                                                           BOEduOffer.CurriculumFilterType itemFilter,
                                                           string filterValue,
                                                           string usernameFilterValue,
                                                           List<Guid> organisationUnits, 
                                                           bool includeOnlyOULeafManagers,
                                                           int? targetGroups,
                                                           int cursorPos,
                                                           int? maxRecords,
                                                           ref int maxRecordsInDatabase)
        {
            // Unlike LearningStatusQuota, filterValue is split into two pattern parts instead of
            // being sent whole.
            var patterns = DbUtil.SplitSeachPattern(filterValue, true);
            // Input/output count parameter, seeded from the caller's value and read back after the
            // call, as in LearningStatusQuota.
            var recordsInDatabase = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase) { Direction = ParameterDirection.InputOutput };
            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId },
                new SqlParameter("@mandator_id", mandatorId),
                new SqlParameter("@itemFilter", itemFilter.GetHashCode()),
                new SqlParameter("@pattern1", patterns.Item1),
                new SqlParameter("@pattern2", patterns.Item2),
                (null != maxRecords && -1 != maxRecords) ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int),
                (-1 != cursorPos) ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int),
                recordsInDatabase
            };

            // The account filter is added only for non-empty text.
            if (!String.IsNullOrEmpty(usernameFilterValue))
                sqlParameters.Add(new SqlParameter("@accountFilter", usernameFilterValue));
            // targetGroups is a single nullable id here, sent as @targetGroup_id only when it has
            // a value.
            if (targetGroups != null)
                sqlParameters.Add(new SqlParameter("@targetGroup_id", targetGroups.Value));
            if (organisationUnits != null && organisationUnits.Count > 0)
                sqlParameters.Add(DbUtil.Param("@organisationUnits", organisationUnits));

            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            // DbAccess is released by the using block instead of an explicit CloseConnection call.
            using (DbAccess msdb = new DbAccess())
            {
                DataSet ds = msdb.GetDataSetRows("sp_StatsGetLearningStatusQuotaDetails", sqlParameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    maxRecordsInDatabase = int.Parse(recordsInDatabase.Value.ToString());
                    return ds.Tables[0];
                }
                else
                    return null;
            }
        }
        
        public static DataTable LearningStatusQuotaUserDetails(AppUser currentUser,
                                                               int selectedUser, 
                                                               Guid? eduOffer,
                                                               string filterValue,
                                                               ItemType itemType,
                                                               BOEduOffer.CurriculumFilterType eduOfferFilter,
                                                               int cursorPos,
                                                               int? maxRecords,
                                                               ref int maxRecordsInDatabase)
        {
            // Per-user detail page from sp_StatsGetLearningStatusQuotaUserDetails for
            // selectedUser. It has optional offering, text, item-type and offering-type filters,
            // and returns null when no table comes back.
            DbAccess msdb = new DbAccess();
            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(new SqlParameter("@user_id", selectedUser));
            
            if (eduOffer != null)
                sqlParameters.Add(new SqlParameter("@eduOffer_id", eduOffer.Value));
            if (!String.IsNullOrEmpty(filterValue))
                sqlParameters.Add(new SqlParameter("@filterValue", filterValue));
            // ItemType.All and CurriculumFilterType.All mean no filter and omit their parameter;
            // any other value is sent as its GetHashCode result.
            if (itemType != ItemType.All)
                sqlParameters.Add(new SqlParameter("@itemTypes", itemType.GetHashCode()));
            if (eduOfferFilter != BOEduOffer.CurriculumFilterType.All)
                sqlParameters.Add(new SqlParameter("@eduOfferType", eduOfferFilter.GetHashCode()));

            // Paging sentinels follow LearningStatusQuota: -1 or null becomes an Int-typed
            // parameter without a value.
            sqlParameters.Add((-1 != cursorPos) ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int));
            sqlParameters.Add((null != maxRecords && -1 != maxRecords) ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int));
            SqlParameter recordsInDatabase = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            recordsInDatabase.Direction = ParameterDirection.InputOutput;
            sqlParameters.Add(recordsInDatabase);

            DataSet ds = null;
            try
            {
                ds = msdb.GetDataSetRows("sp_StatsGetLearningStatusQuotaUserDetails", sqlParameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // The count is copied back only when a table exists; otherwise the caller's
                    // value stays.
                    maxRecordsInDatabase = int.Parse(recordsInDatabase.Value.ToString());
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null)
                    ds.Dispose();
                msdb.CloseConnection();
            }
            return null;
        }

        public static DateTime? LearningStatusQuotaExecution()
        {
            // Takes no parameters. It reads the created value of the first row of
            // sp_StatsGetLearningStatusQuotaExecution through CommonHelper.GetDate, and returns
            // null when there is no row.
            DbAccess msdb = new DbAccess();
            var sqlParameters = new List<SqlParameter>();
            DateTime? lastExecution = null;
            try
            {
                DataSet ds = msdb.GetDataSetRows("sp_StatsGetLearningStatusQuotaExecution", sqlParameters);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    lastExecution = CommonHelper.GetDate(ds.Tables[0].Rows[0]["created"]);
            }
            finally
            {
                msdb.CloseConnection();
            }
            return lastExecution;
        }
        
        public static QueryResult<ReCertificationOverview> GetReCertificationOverview(Guid mandator_id,
                                                                                      int user_id,
                                                                                      string searchValue,
                                                                                      string login,
                                                                                      Guid? item_id,
                                                                                      int? validItems,
                                                                                      List<Guid> organisationUnits,
                                                                                      bool includeOnlyOULeafManagers,
                                                                                      List<int> targetGroups,
                                                                                      int? expiredYear,
                                                                                      Paging paging,
                                                                                      bool includeCurrentLevelManagers, // 20210506 Added includeCurrentLevelManagers whenever user is manager and checkbox for include direct subordinates is selected in student list.
                                                                                      bool isAuthorizedForAllTgsContent,
                                                                                      int? calendarYear = null)
        {
            // Pages recertification data via sp_StatsGetReCertificationOverview and wraps the set
            // in a QueryResult. Paging supplies page size and position and receives the overall
            // total. The incoming paging.TotalRecords is sent as the starting value of the output
            // parameter.
            var patterns = DbUtil.SplitSeachPattern(searchValue, true);
            var recordsInDatabase = new SqlParameter("recordsInDatabase", paging.TotalRecords) { Direction = ParameterDirection.InputOutput };

            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("mandator_id", mandator_id),
                new SqlParameter("pattern1", System.Data.SqlDbType.NVarChar) { Value = patterns.Item1 },
                new SqlParameter("pattern2", System.Data.SqlDbType.NVarChar) { Value = patterns.Item2 },
                new SqlParameter("recordsPerPage", paging.PageSize),
                new SqlParameter("cursorPos", paging.Position),
                recordsInDatabase
            };

            if (!string.IsNullOrEmpty(login))
                sqlParameters.Add(new SqlParameter("login", login));
            if (item_id != null)
                sqlParameters.Add(new SqlParameter("item_id", item_id.Value));
            // A validItems of null or 0 means no validity filter and the parameter is omitted.
            if (validItems != null && validItems.Value != 0)
                sqlParameters.Add(new SqlParameter("valid", validItems.Value));
            if (targetGroups != null && targetGroups.Count > 0)
                sqlParameters.Add(DbUtil.Param("targetGroups", targetGroups));
            if (organisationUnits != null && organisationUnits.Count > 0)
                sqlParameters.Add(DbUtil.Param("organisationUnits", organisationUnits));
            // expiredYear is sent only when positive; null, zero or a negative value means no year
            // filter.
            if (expiredYear != null && expiredYear.Value > 0)
                sqlParameters.Add(new SqlParameter("expiredYear", expiredYear.Value));
            sqlParameters.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
            sqlParameters.Add(new SqlParameter("@includeCurrentLevelManagers", includeCurrentLevelManagers));
            sqlParameters.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = user_id });
            sqlParameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
            // The nullable calendarYear is boxed as the value of a SmallInt-typed parameter.
            sqlParameters.Add(new SqlParameter("@calendarYear", System.Data.SqlDbType.SmallInt) { Value = (object)calendarYear });

            // The certification types allowed for the mandator are fetched by a separate call
            // before the query, then sent as a one-column table whose column is named value.
            List<CertificationType> availableCertTypes = BOExpiredItems.GetAllowedCertificationTypesForMandator(mandator_id);
            sqlParameters.Add(new SqlParameter("@availableCertificationTypes", DbUtil.ConvertToDataTable(availableCertTypes.Cast<int>(), "value")));

            QueryResult<ReCertificationOverview> result = null;
            using (DbAccess msdb = new DbAccess())
            {
                DataSet ds = msdb.GetDataSetRows(("sp_StatsGetReCertificationOverview"), sqlParameters);
                // The output is unboxed to int, so it must come back as an Int32.
                // paging.TotalRecords is updated before the null check on ds, so it changes even
                // when no result object is built.
                paging.TotalRecords = (int)recordsInDatabase.Value;
                if (ds != null)
                    result = new QueryResult<ReCertificationOverview>(ds, paging.TotalRecords);
            }
            return result;
        }

        public static List<ReCertificationOverviewItem> GetReCertificationOverviewItems(Guid mandator_id, bool multiMandatorMode, List<Guid> orgUnitIds, List<int> targetGroupIds, bool isAuthorizedForAllTgsContent)
        {
            // Uses Dapper instead of DbAccess. Allowed certification types are loaded first so
            // they can be sent as the third table-valued parameter.
            List<CertificationType> availableCertTypes = BOExpiredItems.GetAllowedCertificationTypesForMandator(mandator_id);

            using (IDbConnection cnn = Database.CreateConnection())
            {
                // The connection is opened explicitly and disposed by the using block once the
                // buffered list has been built.
                cnn.Open();
                // Runs sp_StatsGetReCertificationItems as a stored procedure and maps each row to
                // ReCertificationOverviewItem. Id lists are sent as one-column tables typed
                // dbo.typeIntList or dbo.typeGuidList. The positional arguments after the
                // parameter object are the transaction (none), buffered (true, so every row is
                // read before ToList returns), the shared command timeout and the command type.
                return cnn.Query<ReCertificationOverviewItem>("sp_StatsGetReCertificationItems",
                                                              new
                                                              {
                                                                  mandator_id = mandator_id,
                                                                  multiMandator = multiMandatorMode ? 1 : 9,
                                                                  isAuthorizedForAllTgsContent = isAuthorizedForAllTgsContent ? 1 : 0,
                                                                  targetGroups = DbUtil.ConvertToDataTable(targetGroupIds, "value").AsTableValuedParameter("dbo.typeIntList"),
                                                                  organisationUnits = DbUtil.ConvertToDataTable(orgUnitIds, "value").AsTableValuedParameter("dbo.typeGuidList"),
                                                                  availableCertificationTypes = DbUtil.ConvertToDataTable(availableCertTypes.Cast<int>(), "value").AsTableValuedParameter("dbo.typeIntList")
                                                              },
                                                              null,
                                                              true,
                                                              Database.CommandTimeout, 
                                                              CommandType.StoredProcedure).ToList();
            }
        }

        public static Dictionary<int, string> GetReCertificationOverviewYears(Guid mandator_id, bool multiMandatorMode)
        {
            // Returns the recertification years as a dictionary whose key is the year and whose
            // value is the same year as a string; returns null when no table comes back.
            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("mandator_id", mandator_id),
                new SqlParameter("multiMandator", multiMandatorMode ? 1 : 0),
            };

            using (DbAccess msdb = new DbAccess())
            {
                DataSet ds = msdb.GetDataSetRows(("sp_StatsGetReCertificationYears"), sqlParameters);
                // ToDictionary throws ArgumentException on a repeated key, so each year must
                // appear only once. GetColumnValue is given 0 as its fallback for both key and
                // value.
                if (ds != null && ds.Tables.Count > 0)
                    return ds.Tables[0].AsEnumerable().ToDictionary(row => DbUtil.GetColumnValue<int>(row, "year", 0), row => DbUtil.GetColumnValue<int>(row, "year", 0).ToString());
            }
            return null;
        }

        public static QueryResult<ItemsMapping> GetItemStatistics(int currentUserId,
                                                                  Guid mandator_id,
                                                                  string searchValue,
                                                                  List<Guid> itemIds,
                                                                  List<Guid> organisationUnits,
                                                                  bool isAuthorizedForAllTgsContent,
                                                                  List<int> targetGroups,
                                                                  bool includeOnlyOULeafManagers,
                                                                  DateTime? startDate,
                                                                  DateTime? endDate,
                                                                  Paging paging,
                                                                  int? itemType_id)
        {
            // Pages item statistics via sp_GetItemStatistics and wraps them in a QueryResult,
            // updating paging.TotalRecords from the output parameter. Dates and itemType_id are
            // passed as given, null included; id lists are sent only when non-empty.
            var patterns = DbUtil.SplitSeachPattern(searchValue, true);
            var recordsInDatabase = new SqlParameter("recordsInDatabase", paging.TotalRecords) { Direction = ParameterDirection.InputOutput };

            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("current_user_id", System.Data.SqlDbType.Int) {Value = currentUserId},
                new SqlParameter("mandator_id", mandator_id),
                new SqlParameter("pattern1", System.Data.SqlDbType.NVarChar) { Value = patterns.Item1},
                new SqlParameter("pattern2", System.Data.SqlDbType.NVarChar) { Value = patterns.Item2},
                new SqlParameter("startDate", startDate),
                new SqlParameter("endDate", endDate),
                new SqlParameter("recordsPerPage", paging.PageSize),
                new SqlParameter("cursorPos", paging.Position),
                new SqlParameter("childManagersOnly", includeOnlyOULeafManagers),
                new SqlParameter("isAuthorizedForAllTgsContent", System.Data.SqlDbType.Bit) { Value = isAuthorizedForAllTgsContent },
                new SqlParameter("itemTypeId", itemType_id),
                recordsInDatabase
            };

            if (itemIds != null && itemIds.Count > 0)
                sqlParameters.Add(DbUtil.Param("itemIds", itemIds));
            if (targetGroups != null && targetGroups.Count > 0)
                sqlParameters.Add(DbUtil.Param("targetGroups", targetGroups));
            if (organisationUnits != null && organisationUnits.Count > 0)
                sqlParameters.Add(DbUtil.Param("organisationUnits", organisationUnits));

            // VIAC-3845: custom paging approach to resolve the performance issue
            QueryResult<ItemsMapping> result = null;
            // The output value is read after GetDataSetRows returns and before the using block
            // disposes DbAccess.
            using (DbAccess msdb = new DbAccess())
            {
                DataSet ds = msdb.GetDataSetRows("sp_GetItemStatistics", sqlParameters);
                paging.TotalRecords = (int)recordsInDatabase.Value;
                if (ds != null)
                    result = new QueryResult<ItemsMapping>(ds, paging.TotalRecords);
            }
            return result;
        }
        
        public static QueryResult<ItemsMapping> GetItemUsersStatisticsDetail(int currentUserId,
                                                                    Guid mandator_id,
                                                                    List<int> targetGroups,
                                                                    List<Guid> organisationUnits,
                                                                    bool isAuthorizedForAllTgsContent,
                                                                    Guid itemId,
                                                                    string login,
                                                                    DateTime? startDate,
                                                                    DateTime? endDate,
                                                                    bool childManagersOnly,
                                                                    bool requestingUserCanSeeAllOus,
                                                                    string searchValue,
                                                                    Certificate certificateFilter,
                                                                    ItemsStatus status,
                                                                    Paging paging,
                                                                    BOUser.SortSpec sortOrder)
        {
            // Pages the users behind one item from sp_GetItemStatisticsDetails, with the same
            // QueryResult and paging pattern as GetItemStatistics. Here the target-group and
            // org-unit lists are always sent and the login is passed as given.
            QueryResult<ItemsMapping> result = null;
            var patterns = DbUtil.SplitSeachPattern(searchValue, true);
            var recordsInDatabase = new SqlParameter("recordsInDatabase", paging.TotalRecords) { Direction = ParameterDirection.InputOutput };

            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId },
                new SqlParameter("mandator_id", mandator_id),
                DbUtil.Param("targetGroups", targetGroups),
                DbUtil.Param("organisationUnits", organisationUnits),
                new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent),
                new SqlParameter("itemId", itemId),
                new SqlParameter("login", login),
                new SqlParameter("startDate", startDate),
                new SqlParameter("endDate", endDate),
                new SqlParameter("childManagersOnly", childManagersOnly),
                new SqlParameter("requestingUserCanSeeAllOus", requestingUserCanSeeAllOus),
                new SqlParameter("globalSearchPattern1", System.Data.SqlDbType.NVarChar) { Value = patterns.Item1 },
                new SqlParameter("globalSearchPattern2", System.Data.SqlDbType.NVarChar) { Value = patterns.Item2 },
                new SqlParameter("status", (int)status),
                new SqlParameter("recordsPerPage", paging.PageSize),
                new SqlParameter("cursorPos", paging.Position),

                recordsInDatabase
            };

            // Certificate.All means no certificate filter, so the parameter is omitted; other
            // values are sent as their integer value.
            if (certificateFilter != Certificate.All)
                sqlParameters.Add(new SqlParameter("certificateFilter", (int)certificateFilter));
            // The sort order is sent as the numeric value of BOUser.SortSpec.
            sqlParameters.Add(new SqlParameter("@sortOrder", (int)sortOrder));

            // VIAC-3845: custom paging approach to resolve the performance issue
            using (DbAccess msdb = new DbAccess())
            {
                DataSet ds = msdb.GetDataSetRows("sp_GetItemStatisticsDetails", sqlParameters);
                // As in GetItemStatistics, the output must be an Int32, and the total is updated
                // even when no set comes back.
                paging.TotalRecords = (int)recordsInDatabase.Value;
                if (ds != null)
                    result = new QueryResult<ItemsMapping>(ds, paging.TotalRecords);
            }
            return result;
        }

        public static DataTable GetDigiCheckStatistics(int currentUserId, 
                                                       Guid mandatorId,
                                                       List<Guid> organisationUnitIds,
                                                       bool ignoreOrganisationUnits,
                                                       bool childManagersOnly,
                                                       List<int> targetGroupIds,
                                                       bool isAuthorizedForAllTgsContent,
                                                       Guid themeId,
                                                       out int totalRecords)
        {
            // Returns the first table of sp_StatsGetDigiCheckStatistics; every filter is sent with
            // an explicit SQL type.
            List<SqlParameter> sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId },
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                DbUtil.Param("@organisationUnitIds", organisationUnitIds),
                new SqlParameter("@ignoreOrganisationUnits", SqlDbType.Bit){Value = ignoreOrganisationUnits},
                new SqlParameter("@childManagersOnly", SqlDbType.Bit){Value = childManagersOnly},
                DbUtil.Param("@targetGroupIds", targetGroupIds),
                new SqlParameter("@isAuthorizedForAllTgsContent", SqlDbType.Bit) { Value = isAuthorizedForAllTgsContent },
                new SqlParameter("@themeId", SqlDbType.UniqueIdentifier) { Value = themeId }
            };

            using (DbAccess db = new DbAccess())
            {
                var result = db.GetDataSetRows("sp_StatsGetDigiCheckStatistics", sqlParameters).Tables[0];
                // There is no paging or output count here, so totalRecords is simply the number of
                // rows returned.
                totalRecords = result.Rows.Count;
                return result;
            }
        }

        //Get course/module item details
        public static DataTable GetModuleItemsStatistics(Guid moduleId, string searchValue, List<int> itemTypes, ItemsStatus status, Certificate certificateFilter) 
        {
            // Returns item statistics for one module from sp_GetModuleItemsStatistics without
            // paging. The search text is split into two patterns, and the itemTypes list is always
            // sent.
            var patterns = DbUtil.SplitSeachPattern(searchValue, true);

            var sqlParameters = new List<SqlParameter>
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier){ Value = moduleId },
                new SqlParameter("globalSearchPattern1", System.Data.SqlDbType.NVarChar) { Value = patterns.Item1 },
                new SqlParameter("globalSearchPattern2", System.Data.SqlDbType.NVarChar) { Value = patterns.Item2 },
                new SqlParameter("status", (int)status)
            };
            sqlParameters.Add(DbUtil.Param("@itemTypes", itemTypes));

            // The certificate filter is omitted for Certificate.All and otherwise sent as its
            // integer value.
            if (certificateFilter != Certificate.All)
                sqlParameters.Add(new SqlParameter("certificateFilter", (int)certificateFilter));

            // VIAC-4076: performance improvement on Statistics->courses tab page
            using (DbAccess msdb = new DbAccess())
            {
                var ds = msdb.GetDataSetRows("sp_GetModuleItemsStatistics", sqlParameters);
                return ds.Tables[0];
            }
        }

        public static DataTable GetModuleItemsPerUserStatistics(Guid moduleId, int userId, string searchValue, List<int> itemTypes, ItemsStatus status, Certificate certificateFilter, Paging paging, out int totalRecords)
        {
            // Paged per-user variant of GetModuleItemsStatistics for one module and user.
            var patterns = DbUtil.SplitSeachPattern(searchValue, true);
            SqlParameter recordsInDatabase = new SqlParameter("recordsInDatabase", paging.TotalRecords) { Direction = ParameterDirection.InputOutput };

            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier){ Value = moduleId },
                new SqlParameter("@user_id", SqlDbType.Int){ Value = userId },
                new SqlParameter("globalSearchPattern1", System.Data.SqlDbType.NVarChar) { Value = patterns.Item1 },
                new SqlParameter("globalSearchPattern2", System.Data.SqlDbType.NVarChar) { Value = patterns.Item2 },
                new SqlParameter("status", (int)status),
                new SqlParameter("recordsPerPage", paging.PageSize),
                new SqlParameter("cursorPos", paging.Position),
                recordsInDatabase,
            };
            sqlParameters.Add(DbUtil.Param("@itemTypes", itemTypes));

            if (certificateFilter != Certificate.All)
                sqlParameters.Add(new SqlParameter("certificateFilter", (int)certificateFilter));

            using (DbAccess msdb = new DbAccess())
            {
                var ds = msdb.GetDataSetRows("sp_GetModuleItemsPerUserStatistics", sqlParameters);
                // The output count is written to both paging.TotalRecords and totalRecords before
                // the table check, so both are set even when null is returned.
                paging.TotalRecords = totalRecords = (int)recordsInDatabase.Value;
                if (ds != null && ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            return null;
        }

        public static int GetUsersTestAssignedCount(List<int> selectedUsers, Guid test_id)
        {
            var sqlParameters = new List<SqlParameter>()
            {
                DbUtil.Param("@selectedUsers", selectedUsers),
                new SqlParameter("@test_id", test_id)
            };

            using (DbAccess accessor = new DbAccess())
            {
                // Returns the integer that DbAccess.Execute yields when calling
                // fn_GetUsersTestAssignedCount with the selected users and the test id.
                return accessor.Execute("fn_GetUsersTestAssignedCount", sqlParameters);
            }
        }

        public static List<int> GetUsersTestAssigned(List<int> selectedUsers, Guid test_id)
        {
            using (IDbConnection cnn = Database.CreateConnection())
            {
                cnn.Open();
                // Runs the table-valued function fn_GetUsersTestAssigned as a text query through
                // Dapper. The selected users go as a dbo.typeIntList table, and the first column
                // of each row is returned as an int.
                return cnn.Query<int>("SELECT * FROM dbo.fn_GetUsersTestAssigned(@selectedUsers, @test_id)",
                                                                new
                                                                {
                                                                    selectedUsers = DbUtil.ConvertToDataTable(selectedUsers, "value").AsTableValuedParameter("dbo.typeIntList"),
                                                                    test_id = test_id,
                                                                },
                                                                null,
                                                                true,
                                                                Database.CommandTimeout,
                                                                CommandType.Text
                                                                ).ToList();
            }
        }

        public static DataTable GetUsersTestAssigned(Guid? mandatorId,
                                                     Guid testId,
                                                     AppUser user,
                                                     BOUser.SortSpec sortSpec,
                                                     int cursorPos,
                                                     int maxRecords,
                                                     string filterString,
                                                     List<int> targetGroupIds,
                                                     List<Guid> orgUnitIds,
                                                     List<int> selectedUsers,
                                                     int? roleID,
                                                     bool? onlyWithMail,
                                                     ref int maxRecordsInDatabase,
                                                     string division,
                                                     bool includeOnlyOULeafManagers = false)
        {
            // Pages the users assigned to a test, with search, target-group, org-unit, selection,
            // role, mail and division filters. Resetting the count first means every exit path,
            // including the catch, leaves a defined value.
            maxRecordsInDatabase = 0;
            // The filter is upper-cased before splitting, so both patterns reach the procedure in
            // upper case.
            if (!String.IsNullOrEmpty(filterString))
                filterString = filterString.ToUpper();
            var patterns = DbUtil.SplitSeachPattern(filterString, true);
            // Every optional filter is always present, either with a value or as a typed parameter
            // without one: a roleID of null or -1, an onlyWithMail of null or false, and an empty
            // division all send no value.
            var sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = user.UserId },
                new SqlParameter("@pattern1", patterns.Item1),
                new SqlParameter("@pattern2", patterns.Item2),
                new SqlParameter("@test_id", testId),
                new SqlParameter("@sortOrder", (int)sortSpec),
                DbUtil.Param("@targetGroupIds", targetGroupIds),
                DbUtil.Param("@orgUnitIds", orgUnitIds),
                DbUtil.Param("@selectedUsers", selectedUsers),
                (-1 != cursorPos) ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int),
                (-1 != maxRecords) ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int),
                (user != null && !user.HasFunction(Function.FcnIsAuthorizedForAllTGs)) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int),
                (roleID == null || roleID == -1) ? new SqlParameter("@role_id", SqlDbType.Int) : new SqlParameter("@role_id", roleID),
                ((onlyWithMail != null && onlyWithMail.Value)) ? new SqlParameter("@onlyWithMail", 1) : new SqlParameter("@onlyWithMail", SqlDbType.Int),
                (!string.IsNullOrEmpty(division)) ? new SqlParameter("@division", division) : new SqlParameter("@division", SqlDbType.NVarChar),
                (mandatorId != null) ? new SqlParameter("@mandator_id", mandatorId) : new SqlParameter("@mandator_id", (object)null),
                new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers),
            };

            DbAccess msdb = new DbAccess();
            DataSet ds = null;
            try
            {
                var rc = msdb.GetDataSetRows(out ds, "sp_StatisticsGetUsersTestAssignement", sqlParameters);
                // A non-zero return code throws here, and the catch below turns it into a null
                // result.
                if (rc != 0)
                    throw new DatabaseException("sp_StatisticsGetUsersTestAssignement", rc);
                // The total comes from the recordsInDatabase column of the first row through
                // GetInt with fallback 0; with no rows it stays 0 from the reset above.
                if (ds.Tables[0].Rows.Count > 0) maxRecordsInDatabase = GetInt(ds.Tables[0].Rows[0]["recordsInDatabase"], 0);
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                // Any exception, including the DatabaseException above, is logged at warning level
                // and not rethrown, so callers see null together with a count of 0.
                log.Warn("Caught Exception: ", ex);
                maxRecordsInDatabase = 0;
                return null;
            }
            finally
            {
                // Runs on success and on the caught failure alike, closing the connection and then
                // disposing the set.
                msdb.CloseConnection();
                if (ds != null) ds.Dispose();
            }
        }
    }
}
