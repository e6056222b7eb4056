/*
 * Runs the database reads and writes behind tests: web player client actions, group test state,
 * test history, expired or reset tests, assigned users, single test rows and learning
 * recommendation tiles. Most methods follow one pattern. They build a parameter list, call one
 * stored procedure through DbAccess or one SQL function through a Dapper connection, and close the
 * connection in finally or through using. Methods that use GetDataSetRows treat a nonzero status
 * as failure and throw. With no result set, some of them return null and others return an empty
 * DataTable. No state is shared between calls other than the static logger.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;
using System.Transactions;
using System.Web;
using System.Web.SessionState;

using Dapper;

using Veldabex.BizObjects.Linker;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.ListEntries;

using WELRODOR.Utils;

using Constants = Veldabex.Core.Constants;

#endregion

namespace Veldabex.BizObjects {
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOTests {

        public enum WebPlayerClientAction
        {
            None = 0,
            Refresh = 1,
            Close = 2,
            Delete = 3,
        }

        public enum TestDesktopMode
        {
            EventFeedback = 2,
        }

        /// <summary>
        /// The logger is written only in GetTasWebPlayerClientAction, which swallows its errors;
        /// every other method lets exceptions reach the caller after closing its connection.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOTests));
        
        /// <summary>
        /// Guid.Empty returns None without touching the database. Because errors are logged and
        /// also answered with None, a caller cannot tell a failed read from "no action pending".
        /// </summary>
        public static WebPlayerClientAction GetTasWebPlayerClientAction(Guid testsession_id) {
            if (testsession_id == Guid.Empty)
                return WebPlayerClientAction.None;

            var db = new DbAccess();

            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@testsession_id", testsession_id));

            try {
                // Only the first column of the first row is used; any further rows are ignored.
                var dr = db.GetDataRows("sp_GetTasWebPlayerClientAction", param);

                if (dr.HasRows) {
                    dr.Read();

                    // The integer is cast without a range check, so a stored 7 comes back as
                    // (WebPlayerClientAction)7 rather than None.
                    return (BOTests.WebPlayerClientAction)CommonHelper.GetInt(dr[0]);
                }
            } catch (Exception ex) {
                log.Error(ex);
            } finally {
                // Runs on the early return inside try as well, so the connection is closed on
                // every path.
                db.CloseConnection();
            }

            return WebPlayerClientAction.None;
        }

        /// <summary>
        /// Guid.Empty is ignored silently. Unlike the getter, a failure from Execute propagates to
        /// the caller; only the connection is closed on the way out.
        /// </summary>
        public static void SetTasWebPlayerClientAction(Guid testsession_id, WebPlayerClientAction action) {
            if (testsession_id == Guid.Empty)
                return;

            var db = new DbAccess();

            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@testsession_id", testsession_id));
            // The enum travels as its integer value, e.g. Close is stored as 2.
            param.Add(new SqlParameter("@action_id", (int)action));

            try {
                db.Execute("sp_SetTasWebPlayerClientAction", param);
            } finally {
                db.CloseConnection();
            }
        }
        
        /// <summary>
        /// Gets all modules that have group tests
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <returns></returns>
        public static DataTable GetModulesWithGroupTests(Guid mandator_id) {
            var db = new DbAccess();
            var ds = (DataSet)null;
            var param = new List<SqlParameter>();

            param.Add(new SqlParameter("@mandator_id", mandator_id));

            try {
                // A nonzero status from GetDataSetRows counts as failure, and the procedure name
                // goes into the exception text to identify it.
                if (db.GetDataSetRows(out ds, "sp_GetModulesWithGroupTests", param) != 0) {
                    throw new Exception("Error in sp_GetModulesWithGroupTests");
                }

                // Returns null when the procedure produced no result set, so callers must check
                // for null rather than for an empty table.
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                } else {
                    return null;
                }
            } finally {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Gets the grouptests for a given module
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="module_id"></param>
        /// <returns></returns>
        public static DataTable GetGroupTestsForModule(Guid mandator_id, Guid module_id, AppUser currentUser) {
            var db = new DbAccess();
            var ds = (DataSet)null;
            var param = new List<SqlParameter>();

            param.Add(new SqlParameter("@mandator_id", mandator_id));
            param.Add(new SqlParameter("@module_id", module_id));
            // The user id is typed explicitly as Int, so the parameter does not depend on type
            // inference from the value.
            param.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser.UserId });
            // GetHashCode turns the right check into the integer that the Int parameter carries;
            // for a bool result this is 1 for true and 0 for false.
            param.Add(new SqlParameter("@hasFullItemRight", SqlDbType.Int) { Value = currentUser.HasFunction(Function.FcnIsAuthorizedForAllItems).GetHashCode() });

            try {
                if (db.GetDataSetRows(out ds, "sp_GetGroupTestsForModule", param) != 0) {
                    throw new Exception("Error in sp_GetGroupTestsForModule");
                }
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                } else {
                    return null;
                }
            } finally {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Save the test state(teststessionstate, teststationaction, partindex, questionindex) while drive the test
        /// </summary>
        /// <param name="test_id"></param>
        /// <param name="module_id"></param>
        /// <param name="testSessionState"></param>
        /// <param name="testPartIndex"></param>
        /// <param name="questionIndex"></param>
        /// <param name="action"></param>
        public static void UpdateGroupTestState(Guid test_id, Guid module_id, int? testSessionState, int? testPartIndex, int? questionIndex, WebPlayerClientAction? action) {

            var db = new DbAccess();
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@test_id", test_id));
            param.Add(new SqlParameter("@module_id", module_id));
            // A null state or index is handed over as a C# null. ADO.NET treats that as an omitted
            // value, not as DBNull, so the stored procedure decides what a missing value means.
            param.Add(new SqlParameter("@testSessionState", testSessionState));
            param.Add(new SqlParameter("@testPartIndex", testPartIndex));
            param.Add(new SqlParameter("@questionIndex", questionIndex));
            // Without an action the @action_id parameter is left out entirely, which is different
            // from sending a value of None (0).
            if (action.HasValue) {
                param.Add(new SqlParameter("@action_id", (int)action.Value));
            }

            try {
                db.Execute("sp_SaveTasGroupTestState", param);
            } finally {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// get all test for tagetgroupmanager to view performances (performance button)
        /// </summary>
        /// <param name="userAsTargetGroupManager"></param>
        /// <returns></returns>
        public static DataTable Select(AppUser userAsTargetGroupManager) {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@user_id", userAsTargetGroupManager.UserId));

            var db = new DbAccess();
            DataSet ds = null;
            try {
                if (db.GetDataSetRows(out ds, "sp_GetTestsForTGM", param) != 0)
                    throw new Exception("Error in sp_GetTestsForTGM");

                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else {
                    return null;
                }
            } finally {
                if (ds != null)
                    ds.Dispose();
                db.CloseConnection();
            }
        }
        
        /// <summary>
        /// Get count of participants in GroupTest
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="testId"></param>
        /// <returns></returns>
        public static int GetGroupTestParticipantsCount(Guid moduleId, Guid testId)
        {
            // The parameter names of the anonymous object bind to @moduleId and @testId. A SELECT
            // of a scalar function yields exactly one row, so First() reads the function's value.
            // The using block disposes the connection even when the query throws.
            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();

                return conn.Query<int>("SELECT [dbo].[fn_GetGroupTestParticipantsCount](@moduleId, @testId)", new { moduleId, testId },
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.Text)
                    .First();
            }
        }
        /// <summary>
        /// Get count of questions in test execution
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public static int GetQuestionCountForTestExecution(Guid testId)
        {
            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();

                // This follows the same one-row scalar pattern as the participant count, with only
                // the test id as input.
                return conn.Query<int>("SELECT [dbo].[fn_GetQuestionCountForTestExecution](@testId)", new { testId },
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.Text)
                    .First();
            }
        }

        /// <summary>
        /// Get Test History for user
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DataTable GetTestHistoryForUser(IAppUser user) {
            // This calls the same procedure as GetTestHistoryByUserId, taking the ids from the
            // user object, so the two return the same table for the same user id and language.
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@user_id", user.UserId));
            param.Add(new SqlParameter("@lang_id", user.LanguageId));

            var db = new DbAccess();
            DataSet ds = null;
            try {
                if (db.GetDataSetRows(out ds, "sp_GetTasTestsHistoryForUser", param) != 0)
                    throw new Exception("Error in sp_GetTasTestsHistoryForUser");

                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else {
                    return null;
                }
            } finally {
                if (ds != null)
                    ds.Dispose();
                db.CloseConnection();
            }
        }

        /// <summary>
        /// This overload is for callers that hold only the raw ids rather than a user object.
        /// </summary>
        public static DataTable GetTestHistoryByUserId(Int32 userId, int languageId)
        {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@user_id", userId));
            param.Add(new SqlParameter("@lang_id", languageId));

            var db = new DbAccess();
            DataSet ds = null;
            try
            {
                if (db.GetDataSetRows(out ds, "sp_GetTasTestsHistoryForUser", param) != 0)
                    throw new Exception("Error in sp_GetTasTestsHistoryForUser");

                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else
                {
                    return null;
                }
            }
            finally
            {
                if (ds != null)
                    ds.Dispose();
                db.CloseConnection();
            }
        }

        public static DataTable GetDeletedTestForUser(AppUser user, String testId) {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@user_id", user.UserId));
            param.Add(new SqlParameter("@lang_id", user.LanguageId));
            // new Guid throws for a null or malformed string. That happens before DbAccess is
            // created, so no connection is left open.
            param.Add(new SqlParameter("@test_id", new Guid(testId)));


            var db = new DbAccess();
            DataSet ds = null;
            try {
                if (db.GetDataSetRows(out ds, "sp_GetTasStatsDeletedTestForUser", param) != 0)
                    throw new Exception("Error in sp_GetTasStatsDeletedTestForUser");

                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else {
                    return null;
                }
            } finally {
                if (ds != null)
                    ds.Dispose();
                db.CloseConnection();
            }
        }

        /// <summary>
        /// This shares its shape with GetDeletedTestForUser and differs only in the procedure,
        /// which also covers reset tests.
        /// </summary>
        public static DataTable GetResetOrDeletedTestForUser(AppUser user, String testId) {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@user_id", user.UserId));
            param.Add(new SqlParameter("@lang_id", user.LanguageId));
            param.Add(new SqlParameter("@test_id", new Guid(testId)));

            var db = new DbAccess();
            DataSet ds = null;
            try {
                if (db.GetDataSetRows(out ds, "sp_GetTasStatsResetOrDeletedTestForUser", param) != 0)
                    throw new Exception("Error in sp_GetTasStatsResetOrDeletedTestForUser");

                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else {
                    return null;
                }
            } finally {
                if (ds != null)
                    ds.Dispose();
                db.CloseConnection();
            }
        }

        public static DataTable GetAllResetTests(AppUser appUser) {
            DbAccess db = new DbAccess();
            DataSet ds = null;
            var param = new List<SqlParameter>();

            param.Add(new SqlParameter("@mandator_id", appUser.MandantId));
            param.Add(new SqlParameter("@language_id", appUser.LanguageId));

            try {
                if (db.GetDataSetRows(out ds, "sp_GetExpiredTests", param) != 0) {
                    throw new Exception("Error in sp_GetExpiredTests");
                }
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                } else {
                    return new DataTable();
                }
            } finally {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// The DataSet is not disposed here; only the connection is closed.
        /// </summary>
        public static DataTable GetUsersWithExpiredTestsForTargetGroup(int targetGroupId) {
            var db = new DbAccess();
            var ds = (DataSet)null;
            var param = new List<SqlParameter>();

            param.Add(new SqlParameter("@targetGroup_id", targetGroupId));

            try {
                if (db.GetDataSetRows(out ds, "sp_GetUsersWithExpiredTestsForTargetGroup", param) != 0) {
                    throw new Exception("Error in sp_GetUsersWithExpiredTestsForTargetGroup");
                }

                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                } else {
                    return new DataTable();
                }
            }
            finally {
                db.CloseConnection();
            }
        }

        public static DataTable GetExpiredTestsForUser(int userCn, int targetGroupId, int languageId) {
            var db = new DbAccess();
            var ds = (DataSet)null;
            var param = new List<SqlParameter>();

            // The userCn argument is passed as @user_id.
            param.Add(new SqlParameter("@user_id", userCn));
            param.Add(new SqlParameter("@targetGroup_id", targetGroupId));
            param.Add(new SqlParameter("@lang_id", languageId));

            try {
                if (db.GetDataSetRows(out ds, "sp_GetExpiredTestsForUser", param) != 0) {
                    throw new Exception("Error in sp_GetExpiredTestsForUser");
                }

                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                } else {
                    return new DataTable();
                }
            } finally {
                db.CloseConnection();
            }
        }

        public static DataTable GetAssignedUsersForTest(Guid test_id, string filter, int user_id, string targetGroupIds) {
            var db = new DbAccess();
            var ds = (DataSet)null;
            var param = new List<SqlParameter>();

            // A null or empty list leaves @targetGroupList out, so the procedure falls back to its
            // own handling of a missing list. Because parameters are named, the order they are
            // added in does not matter.
            if (!String.IsNullOrEmpty(targetGroupIds)) {
                param.Add(new SqlParameter("@targetGroupList", targetGroupIds));
            }
            param.Add(new SqlParameter("@test_id", test_id));
            // A null filter is sent as a null value, which ADO.NET treats as omitted.
            param.Add(new SqlParameter("@filter", filter));
            param.Add(new SqlParameter("@user_id", user_id));
            try {
                if (db.GetDataSetRows(out ds, "sp_GetAssignedUsersForTest", param) != 0) {
                    throw new Exception("Error in sp_GetAssignedUsersForTest");
                }

                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                } else {
                    return new DataTable();
                }
            } finally {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the first row of the first table, or null when there is no table or no row.
        /// Extra rows are dropped.
        /// </summary>
        public static DataRow Select(Guid test_id, int languageId) {
            var db = new DbAccess();
            DataSet ds = null;
            var param = new List<SqlParameter>();

            param.Add(new SqlParameter("@test_id", test_id));
            param.Add(new SqlParameter("@language_id", languageId));

            DataRow retValue = null;
            try {
                if (db.GetDataSetRows(out ds, "sp_SelectTestById", param) != 0) {
                    throw new Exception("Error in sp_SelectTestById");
                }
                if (ds.Tables.Count > 0) {
                    DataRowCollection drc = ds.Tables[0].Rows;
                    if (drc.Count > 0) {
                        retValue = drc[0];
                    }
                }
            } finally {
                db.CloseConnection();
            }
            return retValue;
        }

        /// <summary>
        /// DbAccess is disposed by using here instead of an explicit CloseConnection.
        /// </summary>
        public static int GetTasTestCount4Name(Guid mandantId, Guid excludedId, string title) {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@mandator_id", mandantId));
            param.Add(new SqlParameter("@excluded_id", excludedId));
            param.Add(new SqlParameter("@internalName", title));

            // @count is an output parameter, so its value is only available after Execute has run.
            var countParam = new SqlParameter("@count", SqlDbType.Int);
            countParam.Direction = ParameterDirection.Output;
            param.Add(countParam);

            using (var db = new DbAccess()) {
                db.Execute("sp_GetTasTestCount4Name", param);
                // Convert.ToInt32 returns 0 for a C# null but throws for DBNull, so the procedure
                // has to set @count for this call to succeed.
                return Convert.ToInt32(countParam.Value);
            }
        }

        public static DataRow GetInfoDetails(Guid id, int userId, Guid? module_id, int? version) {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@item_id", id));
            param.Add(new SqlParameter("@user_id", userId));
            // Both null and Guid.Empty leave @module_id out, so the two are treated the same.
            if (module_id.HasValue && module_id.Value != Guid.Empty) {
                param.Add(new SqlParameter("@module_id", module_id));
            }

            // A null, zero or negative version leaves @version out; for example, version 0 and
            // version -3 both query without a version.
            if (version.HasValue && version.Value > 0) {
                param.Add(new SqlParameter("@version", version));
            }

            DbAccess db = new DbAccess();
            try {
                DataSet ds;
                // The status returned here is not checked, unlike in the other DataSet readers;
                // the result depends only on whether a first row exists.
                db.GetDataSetRows(out ds, "sp_GetItemInfoTest", param);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                    return ds.Tables[0].Rows[0];
                }
            }
            finally {
                db.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Get Text for LRI-Recommendations (learning recommendation)
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="mandatorId"></param>
        /// <param name="recordsPerPage"></param>
        /// <param name="resourceString"></param>
        /// <param name="urlRoot"></param>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        public static List<LearningRecommendationTileEntry> GetLearningRecommendationItemTileEntries(
            int userId, Guid mandatorId, int recordsPerPage, Func<string, string> resourceString,
            string urlRoot, Uri requestUrl
        )
        {
            // The mandator and the user are loaded before the query. The user supplies the
            // language, and the mandator supplies the flag for excluding passed tests.
            Mandator mandator = BOMandator.GetMandator(mandatorId);

            AppUser appUser = AppUser.Get(userId);

            DynamicParameters parameters = new DynamicParameters(new
            {
                userId = userId,
                mandatorId = mandatorId,
                languageId = appUser.LanguageId,
                recordsPerPage = recordsPerPage,
                excludePassed = mandator.ExcludePassedTests
            });
            parameters.Add("@recordsInDatabase", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (IDbConnection connection = Database.CreateConnection())
            {
                connection.Open();

                // Dapper buffers by default, so every row is read into memory before the Select
                // mapping runs. Each row is dynamic, with column names used as members.
                var result = connection.Query("sp_TileLearningRecommendation", parameters,
                    commandTimeout: Database.CommandTimeout,
                    commandType: CommandType.StoredProcedure);

                return result.Select(x =>
                {
                    // Assigning the dynamic column to Guid converts it at runtime and throws if
                    // the id column is not a guid.
                    Guid itemId = x.id;

                    string fileUrl;

                    // Rows without an image file get a null URL instead of a link to a file.
                    if (x.image_file_id != null)
                        fileUrl = BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true);
                    else
                        fileUrl = null;

                    // Every tile is built as a test. The cast to LinkedObjectType relies on
                    // ItemType.Test and the matching link type sharing the same numeric value.
                    ItemType itemType = ItemType.Test;

                    // The link is generated for appUser.Mandator, while the excludePassed flag
                    // came from the mandator looked up by mandatorId; the two coincide only when
                    // mandatorId is the user's own mandator.
                    var linkGenerator = LinkerFactory.CreateGenerator(
                        new LinkSpecification()
                        {
                            LinkedObjectId = itemId,
                            LinkedObjectType = (LinkedObjectType)itemType,
                            LinkType = ItemLinkType.Info
                        },
                        appUser.Mandator,
                        appUser,
                        requestUrl,
                        urlRoot
                    );

                    // Calling ToString on titleForLearner throws if the column is null, while
                    // description is passed through as it is. The info link gets a tabname query
                    // parameter so that it opens on the learning recommendations tab.
                    return new LearningRecommendationTileEntry(
                         itemId,
                         itemType,
                         fileUrl,
                         x.titleForLearner.ToString(),
                         x.description,
                         linkGenerator.GenerateLink().AddQueryParam("tabname", Veldabex.Web.UI.ViewModel.Tabs.ItemInfoTab.TabNames.TestLearningRecommendations)
                     );
                })
                .ToList();
            }
        }
    }
}
