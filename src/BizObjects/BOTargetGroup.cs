/*
 * Reads and writes target groups, their user and manager assignments, and the rules that assign
 * users to them. Most methods open their own connection, fill parameters for one stored procedure
 * or SQL function, and map the result to a DataTable, DataRow, dictionary, count or Result. Two
 * access styles are used: the DbAccess wrapper with SqlParameter lists, closed in finally or using
 * blocks, and Dapper queries on connections from Database.CreateConnection. The caller's rights
 * are passed to the procedures as 1/0 flags. The rule-saving methods run on a SqlTransaction
 * supplied by the caller, who commits or rolls it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Veldabex.Core.Enums;
using WELRODOR.Utils;
using System.Linq;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.DTO;
using WELRODOR.Utils.Extensions;
using Veldabex.DataAccess;
using Dapper;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.Interfaces;
using TargetGroup = Veldabex.Core.DTO.TargetGroup;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// ComVisible(true) exposes this public type to COM clients. The instance methods further down
    /// read no instance fields, so any instance behaves the same as any other.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOTargetGroup : Veldabex.BizObjects.DataAccess.ITargetGroupData
    {
        #region Fields

        /// <summary>
        /// One logger shared by every method. The Dapper methods that return Result.Fail and the
        /// methods that catch and swallow exceptions write their error here first.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOTargetGroup));

        /// <summary>
        /// Has the same value as the 0 key that the dictionary overload of
        /// GetTargetGroupsForOrgUnits adds for its "no target group" entry.
        /// </summary>
        public const int NoTargetGroupSelectedValue = 0;

        #endregion Fields

        #region Methods

        #region public

        /// <summary>
        /// Returns the single row of one target group, or null when the procedure returns no rows.
        /// A non-zero return code throws DatabaseException instead. GetListOfNames and
        /// GetDisplayName call this overload.
        /// </summary>
        public static DataRow SelectByID(string id)
        {
            // Declared before the try so that the finally block can dispose whatever DataSet the
            // call produced, including on the error path.
            DataSet dsTargetGroup = null;
            List<SqlParameter> parms = new List<SqlParameter>();
            // Convert.ToInt32 turns a null id into 0 and throws FormatException for text that is
            // not a whole number, before any connection work starts.
            parms.Add(new SqlParameter("@targetGroup_id", System.Convert.ToInt32(id)));
            DbAccess dbAccess = new DbAccess();

            try
            {
                int result = dbAccess.GetDataSetRows(out dsTargetGroup, "sp_GetTargetGroup", parms);
                // A non-zero return code means the procedure failed, so the method throws rather
                // than returning a partial or empty row.
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("Maybe someone else deleted the target-group while you try to read it.", "sp_GetTargetGroup", result);
                }

                // Only the first row of the first table is used, and an empty table gives null
                // rather than an exception. Callers that index the result must handle that null.
                return dsTargetGroup.Tables[0].Rows.Count > 0 ? dsTargetGroup.Tables[0].Rows[0] : null;
            }
            finally
            {
                // Runs on every path, including after the DatabaseException above, so the
                // connection is released even when the read fails.
                dbAccess.CloseConnection();
                if (dsTargetGroup != null)
                {
                    dsTargetGroup.Dispose();
                }
            }
        }

        /// <summary>
        /// Typed overload that maps the same procedure's first row onto the TargetGroup DTO through
        /// Dapper. The using block closes the connection when the method returns.
        /// </summary>
        public static TargetGroup SelectByID(int id)
        {
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                // QueryFirstOrDefault gives null when no row comes back and ignores any rows after
                // the first. The anonymous object's property name becomes the procedure parameter
                // name.
                var result = conn.QueryFirstOrDefault<TargetGroup>("sp_GetTargetGroup", new { targetGroupId = id }, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                return result;
            }
        }

        /// <summary>
        /// Looks up several target groups at once from a comma-separated id string. It passes the
        /// ids as one list parameter and returns the first result table without checking a return
        /// code.
        /// </summary>
        public static DataTable SelectByIDs(string idList)
        {
            string sp = "sp_GetTargetGroupsByIDs";
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();
            List<int> tgIds = new List<int>();

            if (!string.IsNullOrEmpty(idList))
                tgIds = idList.Split(',').Select(targetGroup => Convert.ToInt32(targetGroup)).ToList();

            // All ids go into a single parameter built by DbUtil.Param from the list, rather than
            // one SqlParameter per id. An empty list is still passed.
            parms.Add(DbUtil.Param("@targetGroupIDs", tgIds));
            
            try
            {
                return dbAccess.GetDataSetRows(sp, parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Finds a target group by its name within one mandator and requires exactly one match.
        /// Zero matches and several matches both raise DatabaseException with a message naming the
        /// case.
        /// </summary>
        public static DataRow SelectByName(string name, Guid mandatorID)
        {
            DataSet dsTargetGroup = null;
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@name", name));
            parms.Add(new SqlParameter("@mandator_id", mandatorID));
            DbAccess dbAccess = new DbAccess();

            try
            {
                var result = dbAccess.GetDataSetRows(out dsTargetGroup, "sp_GetTargetGroupByName", parms);
                // A failed call and an empty result are treated alike, so the caller always gets
                // either exactly one row or an exception.
                if (result != 0 || dsTargetGroup.Tables[0].Rows.Count == 0)
                {
                    throw new Exceptions.DatabaseException(
                        $"A target group by the name {name} does not exist for mandator {mandatorID}.", "sp_GetTargetGroupByName", result);
                }
                // More than one row with the same name for the mandator is rejected, because the
                // method could not tell which row is wanted.
                if (dsTargetGroup.Tables[0].Rows.Count > 1)
                {
                    throw new Exceptions.DatabaseException(
                        $"'{name}' is not a unique target group name for mandator {mandatorID}.", "sp_GetTargetGroupByName", result);
                }

                return dsTargetGroup.Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
                if (dsTargetGroup != null)
                {
                    dsTargetGroup.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs the assignment query with a typed parameter list built from the
        /// TargetGroupAssignment context, and returns its first table.
        /// SelectAllAssignableTargetGroups consumes the result.
        /// </summary>
        public static DataTable SelectForAssigning(TargetGroupAssignment dto)
        {
            var SelectStoredProcedure = "sp_GetTargetGroupsForAssigning";
    
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier){Value = dto.AdminMandator},
                new SqlParameter("@admin_user_id", SqlDbType.Int){Value = dto.AdminUser},
                new SqlParameter("@authorizedAllTargetGroup", SqlDbType.Int){Value = dto.Functions.AuthorizedForAllTargetGroups.GetHashCode()},
                new SqlParameter("@authorizedForAllOUTargetGroups", SqlDbType.Bit){Value = dto.Functions.AuthorizedForAllOUTargetGroups.GetHashCode()},
                new SqlParameter("@edit_user_id", SqlDbType.Int){Value = (dto.EditUser.HasValue ? dto.EditUser.Value : -1)},
    
            };

            // This method closes DbAccess through using instead of an explicit CloseConnection in
            // finally.
            using (DbAccess dbAccess = new DbAccess())
            {
                DataSet dsResult;
                int returnValue = dbAccess.GetDataSetRows(out dsResult, SelectStoredProcedure, parameters);
                // A non-zero return code throws before any table is read.
                if (returnValue != 0)
                    throw new Exceptions.DatabaseException(SelectStoredProcedure, returnValue);
                return dsResult.Tables[0];
            }
        }

        /// <summary>
        /// Dapper variant of the assignable-groups lookup that maps rows onto
        /// AssignmentEntry&lt;int&gt; and wraps them in a Result.
        /// </summary>
        public static Result<List<AssignmentEntry<int>>> SelectAllAssignableTargetGroupEntries(AppUser appUser, int selectedUserId)
        {
            // The DTO is built here only for its Functions flags. The query takes the edited user
            // from selectedUserId directly.
            var dto = new TargetGroupAssignment(appUser);
            dto.EditUser = selectedUserId;
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    // Each property name of the anonymous object becomes a procedure parameter
                    // name, so renaming a property changes which parameter is sent. The call
                    // materialises the whole list with ToList before the connection closes.
                    var listOfAssignments = conn.Query<AssignmentEntry<int>>("sp_GetTargetGroupsForAssigning", param: new { mandator_id = appUser.MandantId,
                        admin_user_id = appUser.UserId,
                        edit_user_id = selectedUserId,
                        authorizedAllTargetGroup = dto.Functions.AuthorizedForAllTargetGroups.GetHashCode(),
                        authorizedForAllOUTargetGroups = dto.Functions.AuthorizedForAllOUTargetGroups.GetHashCode()},
                        commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();

                    return Result.Ok(listOfAssignments);
                }
                catch (SqlException ex)
                {
                    var error = $"SQL Exception occurred when executing sp_GetTargetGroupsForAssigning: {ex}";
                    log.Error(error);
                    return Result.Fail<List<AssignmentEntry<int>>>(error);
                }
            }
        }

        /// <summary>
        /// Builds an id-to-title map from SelectForAssigning for a given edited user.
        /// </summary>
        public static Dictionary<int, string> SelectAllAssignableTargetGroups(AppUser appUser, int selectedUserId)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            var dto = new TargetGroupAssignment(appUser);
            dto.EditUser = selectedUserId;

            foreach (DataRow row in SelectForAssigning(dto).Rows)
            {
                // A null title maps to an empty string. Dictionary.Add throws ArgumentException if
                // the procedure ever returns the same ID twice.
                result.Add((int)row["ID"], row.IsNull("title") ? string.Empty : row["title"].ToString());
            }
            return result;
        }


        /// <summary>
        /// Builds the same kind of id-to-title map, but from the full ascending list returned by
        /// the mandator-wide Select overload rather than from the assignment query.
        /// </summary>
        public static Dictionary<int, string> SelectAllAssignableTargetGroupsManagers(AppUser appUser)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();

            foreach (DataRow row in Select(true, appUser.MandantId, appUser).Rows)
            {
                result.Add((int)row["ID"], row.IsNull("title") ? string.Empty : row["title"].ToString());
            }
            return result;
        }

        /// <summary>
        /// Same shape as SelectAllAssignableTargetGroupEntries but reads from
        /// sp_GetTargetGroupsForAuthorization. Only SqlException is turned into Result.Fail.
        /// </summary>
        public static Result<List<AssignmentEntry<int>>> SelectAllAssignableTargetGroupsManagersEntries(AppUser appUser, int selectedUserId)
        {
            var dto = new TargetGroupAssignment(appUser);
            dto.EditUser = selectedUserId;

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    var listOfAssignments = conn.Query<AssignmentEntry<int>>("sp_GetTargetGroupsForAuthorization",
                        param: new {mandator_id = appUser.MandantId,
                            admin_user_id = appUser.UserId,
                            edit_user_id = selectedUserId,
                            authorizedAllTargetGroup = dto.Functions.AuthorizedForAllTargetGroups.GetHashCode(),
                            authorizedForAllOUTargetGroups = dto.Functions.AuthorizedForAllOUTargetGroups.GetHashCode()},
                        commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();

                    return Result.Ok(listOfAssignments);
                }
                catch (SqlException ex)
                {
                    var error = $"SQL Exception occurred when executing sp_GetTargetGroupsForAuthorization: {ex}";
                    log.Error(error);
                    return Result.Fail<List<AssignmentEntry<int>>>(error);
                }
            }
        }

        /// <summary>
        /// Gets all target groups of the specified mandant.
        /// </summary>
        /// <returns>DataTable with target groups</returns>
        public static DataTable Select(bool sortAscending, Guid mandator_id, AppUser user)
        {
            // -1 is the starting value of the in/out total. Cursor 1 with Int32.MaxValue records
            // asks for a single page covering every row. The total written back into the local is
            // then discarded.
            int maxRecordsInDatabase = -1;
            return Select(null, sortAscending, 1, Int32.MaxValue, ref maxRecordsInDatabase, mandator_id,  user);
        }

        /// <summary>
        /// Gets all TG which were created by a specific user
        /// </summary>
        public static DataTable Select(bool sortAscending, Guid mandator_id, AppUser user, int? createdByUserID)
        {
            // Same full-list request as above, with empty filterBy and sortBy and a creator
            // filter. The hasNoUsers and isNotAssignedToEduOffers restrictions stay off.
            int maxRecordsInDatabase = -1;
            return Select(null, "", "", sortAscending, 1, Int32.MaxValue, ref maxRecordsInDatabase, mandator_id,
                user, false, false, createdByUserID);
        }


        /// <summary>
        /// Paged overload without column filter or sort column. It forwards to the full Select with
        /// both restrictions off and no creator.
        /// </summary>
        public static DataTable Select(string filter, bool sortAscending, int cursorPos, int maxRecords, ref int maxRecordsInDatabase, Guid mandator_id, AppUser user)
        {
            return Select(filter, "", "", sortAscending, cursorPos, maxRecords, ref maxRecordsInDatabase, mandator_id, user, false, false, null);
        }

        /// <summary>
        /// Adds a filter column on top of the paged overload. It passes an empty sortBy, which the
        /// full Select then leaves out of the parameter list.
        /// </summary>
        public static DataTable Select(string filter, string filterBy, bool sortAscending, 
            int cursorPos, int maxRecords, ref int maxRecordsInDatabase, Guid mandator_id, AppUser user)
        {
            return Select(filter, filterBy, "", sortAscending, cursorPos, maxRecords, ref maxRecordsInDatabase, mandator_id, user, false, false, null);
        }

        /// <summary>
        /// Adds an explicit sort column. All other options stay at their neutral values.
        /// </summary>
        public static DataTable Select(string filter, string filterBy, string sortBy, bool sortAscending, int cursorPos, int maxRecords, ref int maxRecordsInDatabase, Guid mandator_id, AppUser user)
        {
            return Select(filter, filterBy, sortBy, sortAscending, cursorPos, maxRecords, ref maxRecordsInDatabase, mandator_id, user, false, false, null);
        }


        /// <summary>
        /// Paged overload that enables the "no users" and "not assigned to education offers"
        /// restrictions when requested.
        /// </summary>
        public static DataTable Select(string filter, bool sortAscending, int cursorPos, int maxRecords, ref int maxRecordsInDatabase, Guid mandator_id, AppUser user,
            bool hasNoUsers, bool isNotAssignedToEduOffers)
        {
            return Select(filter, "", "", sortAscending, cursorPos, maxRecords, ref maxRecordsInDatabase, mandator_id, user, hasNoUsers, isNotAssignedToEduOffers, null);
        }

        /// <summary>
        /// Core query behind every Select overload. It builds the full parameter set for
        /// sp_GetTargetGroups and returns the requested page. The total row count comes back
        /// through maxRecordsInDatabase.
        /// </summary>
        public static DataTable Select(string filter, string filterBy, string sortBy, bool sortAscending, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase, 
            Guid mandator_id, AppUser user, bool hasNoUsers, bool isNotAssignedToEduOffers, int? createdByUserID, bool isAssignedToQualification = false, string filter_modifyBy = null)
        {
            string SelectStoredProcedure = "sp_GetTargetGroups";

            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            // The total is an input/output parameter: the caller's value is sent in and replaced
            // by the procedure's count after the call.
            SqlParameter paramMaxRecordsInDatabase = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            paramMaxRecordsInDatabase.Direction = ParameterDirection.InputOutput;
            parms.Add(paramMaxRecordsInDatabase);
            // A null maxRecords or -1 both produce a typed Int parameter with no value instead of
            // a page size.
            parms.Add(!maxRecords.HasValue || maxRecords == -1 ? new SqlParameter("@recordsPerPage", SqlDbType.Int) : new SqlParameter("@recordsPerPage", maxRecords));
            // cursorPos -1 is handled the same way: the parameter is sent typed but without a
            // value.
            parms.Add(cursorPos != -1 ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int));
            // The sort direction is encoded as 0 for ascending and 1 for descending.
            parms.Add(new SqlParameter("@sortOrder", (sortAscending ? 0 : 1)));
            // The two rights of the calling user become 1/0 flags, so the procedure can restrict
            // the list to the groups this user may see.
            parms.Add(new SqlParameter("@isAuthorizedForAllTargetGroups", (user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? 1 : 0)));
            parms.Add(new SqlParameter("@isAuthorizedForAllOUTargetGroups", (user.HasFunction(Function.FcnIsAuthorizedForAllTargetGroupOrgUnits) ? 1 : 0)));
            // The user id is set through Value on a typed Int parameter, which fixes the SQL type
            // rather than inferring it from the object.
            parms.Add(new SqlParameter("@current_user_id", SqlDbType.Int){Value = user.UserId});
            parms.Add(new SqlParameter("@hasNoUsers", (hasNoUsers ? 1 : 0)));
            parms.Add(new SqlParameter("@isNotAssignedToEduOffers", (isNotAssignedToEduOffers ? 1 : 0)));
            // Without a creator id, a typed Int parameter with no value is sent.
            parms.Add(createdByUserID != null ? new SqlParameter("@createdByUserID", createdByUserID) : new SqlParameter("@createdByUserID", SqlDbType.Int));

            // A filter of only whitespace counts as no filter. For example, "   " becomes null and
            // is then sent as a valueless NVarChar, while " abc " is sent unchanged.
            if (filter != null && filter.Trim().Equals(string.Empty)) filter = null;
            parms.Add((filter != null) ? new SqlParameter("@filter", filter) : new SqlParameter("@filter", SqlDbType.NVarChar));

            // filterBy is always added, even when an overload passed an empty string.
            parms.Add(new SqlParameter("@filterBy", filterBy));
            // sortBy is only added when non-empty, so the short overloads that pass "" send no
            // sort column at all.
            if (!string.IsNullOrEmpty(sortBy))
            {
                parms.Add(new SqlParameter("@sortBy", sortBy));
            }
            parms.Add(new SqlParameter("@isAssignedToQualification", (isAssignedToQualification ? 1 : 0)));

            // The modifier filter is optional in the same way and is omitted when null or empty.
            if (!string.IsNullOrEmpty(filter_modifyBy))
            {
                parms.Add(new SqlParameter("@filter_modifyBy", filter_modifyBy));
            }

            DbAccess dbAccess = new DbAccess();
            DataSet dsTargetGroups = null;

            try
            {
                int result = dbAccess.GetDataSetRows(out dsTargetGroups, SelectStoredProcedure, parms);
                // A non-zero return code throws before the output parameter is read, so the
                // caller's total is left unchanged on failure.
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException(SelectStoredProcedure, result);
                }
                // The output value is parsed via its string form. For example, a returned 42
                // becomes "42" and then 42. The parameter is only read after GetDataSetRows has
                // completed.
                maxRecordsInDatabase = int.Parse(paramMaxRecordsInDatabase.Value.ToString());
                return dsTargetGroups.Tables[0];
            }
            finally
            {
                // The connection is closed and the DataSet is disposed on every path, after the
                // table reference has been taken for the return value.
                dbAccess.CloseConnection();
                if (dsTargetGroups != null)
                {
                    dsTargetGroups.Dispose();
                }
            }
        }


        /// <summary>
        /// Lists target groups for one user, filtered by the rights of the current user.
        /// </summary>
        public static DataTable SelectByUserID(int userId, AppUser currentUser, Boolean bAssignedOnly)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@user_id", userId));
            parms.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser.UserId });
            // The flag is inverted: bAssignedOnly true sends 0 and false sends 1 to
            // @getAllTargetGroups.
            parms.Add(new SqlParameter("@getAllTargetGroups", (bAssignedOnly ? 0 : 1)));
            parms.Add(new SqlParameter("@isAuthorizedForAllTargetGroups", (currentUser.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? 1 : 0)));
            parms.Add(new SqlParameter("@isAuthorizedForAllOUTargetGroups", (currentUser.HasFunction(Function.FcnIsAuthorizedForAllTargetGroupOrgUnits) ? 1 : 0)));

            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsTargetGroups;
                int result = dbAccess.GetDataSetRows(out dsTargetGroups, "sp_GetTargetGroupsForUser", parms);
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_GetTargetGroupsForUser", result);
                }
                return dsTargetGroups.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Provides the list of target groups for the assignment of a specific user.
        /// </summary>
        /// <param name="user">User</param>
        /// <returns>list of assignment data</returns>
        public Result<List<AssignmentEntry<int>>> SelectTargetGroupsForAssignment(AppUser user, IEnumerable<int> assignedTargetGroups = null, bool skipUserOUassignment = false)
        {
            // Instance method. It passes the already assigned groups to the procedure as a
            // table-valued parameter, so the result can reflect the current selection.
            string SelectStoredProcedure = "sp_SelectTargetGroupsForAssignment";
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    // @intList and the other prefixed names are C# verbatim identifiers, so the
                    // parameter names carry no @. assignedTargetGroups is converted to a
                    // one-column table named value and sent as dbo.typeIntList.
                    var listOfAssignments = conn.Query<AssignmentEntry<int>>(SelectStoredProcedure,
                        param: new
                        {
                            user_id = user.UserId,
                            mandator_id = user.MandantId,
                            isAuthorizedForAllTargetGroups = (user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? 1 : 0),
                            isAuthorizedForAllOUTargetGroups = (user.HasFunction(Function.FcnIsAuthorizedForAllTargetGroupOrgUnits) ? 1 : 0),
                            skipUserOUassignment = skipUserOUassignment ? 1 : 0,
                            @intList = assignedTargetGroups.ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList")

                        },
                        commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();

                    return Result.Ok(listOfAssignments);
                }
                catch (SqlException ex)
                {
                    // The log receives the exception object, while the returned message only names
                    // the procedure.
                    var error = $"SQL Exception occurred when executing '{SelectStoredProcedure}'";
                    log.Error(error, ex);
                    return Result.Fail<List<AssignmentEntry<int>>>(error);
                }
            }
        }

        /// <summary>
        /// Lists the candidate managers of a target group, with the currently chosen managers
        /// passed in as dbo.typeIntList. The id and mandator parameters may be null.
        /// </summary>
        public static Result<List<AssignmentEntry<int>>> SelectTargetGroupManagersForAssignment(int? targetGroup_id, List<int> assignedManagers = null,
            Guid? mandator_id = null)
        {
            string SelectStoredProcedure = "sp_SelectTargetGroupManagersForAssignment";
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    // Like the method above, only SqlException is converted into a failed Result,
                    // and the list is fully read before the connection is disposed.
                    var listOfAssignments = conn.Query<AssignmentEntry<int>>(SelectStoredProcedure,
                        param: new { 
                            @id = targetGroup_id,
                            @mandator_id = mandator_id,
                            @intList = assignedManagers.ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList")
                            
                        }, 
                        commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();

                    return Result.Ok(listOfAssignments);
                }
                catch (SqlException ex)
                {
                    var error = $"SQL Exception occurred when executing '{SelectStoredProcedure}'";
                    log.Error(error, ex);
                    return Result.Fail<List<AssignmentEntry<int>>>(error);
                }
            }
        }

        /// <summary>
        /// Returns the first table for the data-exchange lookup. A null table is replaced by an
        /// empty DataTable, so callers never receive null from here.
        /// </summary>
        public static DataTable SelectForDataExchange(int userId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@user_id", userId));
            DbAccess dbAccess = new DbAccess();
            DataTable result = null;

            try
            {
                // No return code is checked here; the method relies only on the table returned by
                // GetDataSetRows.
                result = dbAccess.GetDataSetRows("sp_GetTargetGroupsForDataExchange", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            if (result == null)
            {
                result = new DataTable();
            }

            return result;
        }

        /// <summary>
        /// Same pattern as SelectForDataExchange, against the forum procedure. A null table becomes
        /// an empty DataTable.
        /// </summary>
        public static DataTable SelectForLDForum(int userId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@user_id", userId));
            DbAccess dbAccess = new DbAccess();
            DataTable result = null;

            try
            {
                result = dbAccess.GetDataSetRows("sp_GetTargetGroupsForLDForum", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            if (result == null)
            {
                result = new DataTable();
            }

            return result;
        }

        /// <summary>
        /// Counts the users assigned to a target group. The count is read from an output parameter,
        /// not from the result set.
        /// </summary>
        public static int GetNumberOfAssignedUsers(int targetGroupId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@targetGroupId", targetGroupId));
            // An Int output parameter of size 4. Its value is filled by the procedure and read
            // after the call.
            SqlParameter outputParam = new SqlParameter("@numOfUsers", SqlDbType.Int, 4);
            outputParam.Value = "";
            outputParam.Direction = ParameterDirection.Output;
            parms.Add(outputParam);
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsResult;
                // The returned DataSet is not used. Only the return code and the output parameter
                // matter.
                int result = dbAccess.GetDataSetRows(out dsResult, "sp_GetTargetGroupInfos", parms);
                if (result != 0) throw new Exceptions.DatabaseException("sp_GetTargetGroupInfos", result);
                int numOfUsers = 0;
                // If the procedure leaves the output as DBNull, its string is empty, TryParse
                // fails and the method returns 0. A value of 17 becomes "17" and then 17.
                Int32.TryParse(outputParam.Value.ToString(), out numOfUsers);
                return numOfUsers;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns library information for a target group. The id is passed as the string it
        /// arrives in.
        /// </summary>
        public static DataTable SelectLibraryInfos(string targetGroupId)
        {
            
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@targetGroupId", targetGroupId));            
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsResult;
                int result = dbAccess.GetDataSetRows(out dsResult, "sp_GetLibraryInfos", parms);
                if (result != 0) throw new Exceptions.DatabaseException("sp_GetLibraryInfos", result);                
                return dsResult.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }



        /// <summary>
        /// Retrieves the assigned OU permissions of the specified TargetGroup grouped in a permission dictionairy.
        /// The key: the ID of an orgnisation unit
        /// The value: the permission of that OU
        /// </summary>
        /// <param name="targetGroupId"></param>
        /// <returns>list of OU's</returns>
        public static Result<Dictionary<Guid, Right>> GetAssignedOrganisationUnitsPermissions(int targetGroupId, Guid? mandatorId = null, int? version = null)
        {
            // The anonymous object supplies tgId, mandator_id and version, with null for the
            // optional ones. A return-value parameter is added next.
            var retVal = new DynamicParameters(new
            {
                tgId = targetGroupId,
                @mandator_id = mandatorId,
                @version = version
            });
            // The procedure's RETURN code is captured in a ReturnValue parameter, which is
            // readable once the query has finished.
            retVal.Add("returnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                const string sp = "sp_GetAssignedTargetGroupOrganisationUnitsPermissions";

                // Each row becomes an entry from organisation unit Guid to permission, with the
                // integer permission cast to Right. ToDictionary throws if the same organisation
                // unit appears twice.
                var ouPermissions = conn.Query(sp, param: retVal, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout)
                    .ToDictionary(key => (Guid) CommonHelper.GetGuid(key.organisationUnit_id),
                        val => (Right) (int) val.permission);

                // Read only after ToDictionary has consumed every row, because the return value
                // arrives after the result set has been read. A non-zero code yields Result.Fail
                // rather than the partial dictionary.
                var resultCode = retVal.Get<int>("@returnValue");
                if (resultCode != 0)
                    return Result.Fail<Dictionary<Guid, Right>>($"Error retrieving OU persmissions for target groups {targetGroupId} ");

                return Result.Ok(ouPermissions);
            }
        }

        /// <summary>
        /// Returns the education offers assigned to a target group as a DataTable with id and title
        /// columns. The optional manager id is passed as null when not given.
        /// </summary>
        public static DataTable GetAssignedEduOffers(int targetGroupId, Guid mandatorId, int? tgm_user_id = null)
        {
            // The property names targetGroupId, mandatorId and tgm_user_id come from the variable
            // names and become the procedure parameter names.
            var retVal = new DynamicParameters(new { targetGroupId, mandatorId, tgm_user_id });
            retVal.Add("returnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                const string sp = "sp_GetAssignedTargetGroupEduOffers";

                // Rows are collected into a Guid-to-title dictionary first, so a repeated offer id
                // throws ArgumentException from ToDictionary.
                var eduOffers = conn.Query(sp, param: retVal, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout)
                    .ToDictionary(key => (Guid) CommonHelper.GetGuid(key.id),
                        val => (string) val.title);

                var resultCode = retVal.Get<int>("@returnValue");
                // The dictionary is turned into a table with the columns id and title, in the
                // order the two names are given.
                var table = eduOffers.ConvertToDataTable("id", "title");
                if (resultCode != 0)
                    throw new Exception($"Error retrieving EduOffers for target groups {targetGroupId} ");
                return table;
            }
        }

        /// <summary>
        /// Same dictionary-then-table flow as GetAssignedEduOffers, for assigned modules.
        /// </summary>
        public static DataTable GetAssignedModules(int targetGroupId, Guid mandatorId)
        {
            var retVal = new DynamicParameters(new { targetGroupId, mandatorId });
            retVal.Add("returnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                const string sp = "sp_GetAssignedTargetGroupModules";

                var modules = conn.Query(sp, param: retVal, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout)
                    .ToDictionary(key => (Guid) CommonHelper.GetGuid(key.id),
                        val => (string) val.title);

                var resultCode = retVal.Get<int>("@returnValue");
                var table = modules.ConvertToDataTable("id", "title");
                if (resultCode != 0)
                    throw new Exception($"Error retrieving Modules for target groups {targetGroupId} ");
                return table;
            }
        }

        /// <summary>
        /// Same flow again, for the target group's qualifications. A non-zero return code throws.
        /// </summary>
        public static DataTable GetAssignedQualifications(int targetGroupId, Guid mandatorId)
        {
            var retVal = new DynamicParameters(new { targetGroupId, mandatorId });
            retVal.Add("returnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                const string sp = "sp_GetTargetGroupQualifications";

                var qualifications = conn.Query(sp, param: retVal, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout)
                    .ToDictionary(key => (Guid) CommonHelper.GetGuid(key.id),
                        val => (string) val.title);

                var resultCode = retVal.Get<int>("@returnValue");
                var table = qualifications.ConvertToDataTable("id", "title");
                if (resultCode != 0)
                    throw new Exception($"Error retrieving Modules for target groups {targetGroupId} ");
                return table;
            }
        }

        /// <summary>
        /// Returns a user's target group assignment history, sorted by the given field.
        /// sortAscending is passed as a bool parameter.
        /// </summary>
        public static DataTable GetUserTgAssignmentHistory(int userId, Guid mandatorId, string sortField, bool sortAscending)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@user_id", userId));
            parms.Add(new SqlParameter("@mandator_id", mandatorId));
            parms.Add(new SqlParameter("@sortField", sortField));
            parms.Add(new SqlParameter("@sortAscending", sortAscending));
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsResult;
                int result = dbAccess.GetDataSetRows(out dsResult, "sp_GetUserTgAssignmentHistory", parms);
                if (result != 0) throw new Exceptions.DatabaseException("sp_GetUserTgAssignmentHistory", result);
                return dsResult.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Deletes a target group through its procedure and returns true only when the return code
        /// is 0. Exceptions from the call propagate after the connection is closed.
        /// </summary>
        public static bool DeleteTargetGroupPhysical(int targetGroupId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@intID", targetGroupId));
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsResult;
                int result = dbAccess.GetDataSetRows(out dsResult, "sp_DeleteTargetGroupPhysical", parms);
                return result == 0;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Lists target groups for a library, or across libraries when library_id is null, limited
        /// by the user's rights.
        /// </summary>
        public static DataTable SelectByLibrary(Guid? library_id, Boolean bAssignedOnly, Guid mandator_id, AppUser user)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // A null library id is sent as a typed UniqueIdentifier parameter with no value.
            parms.Add((library_id != null) ? new SqlParameter("@library_id", library_id.Value) : new SqlParameter("@library_id", SqlDbType.UniqueIdentifier));
            // The flag is inverted here too: bAssignedOnly true sends 0 to @GetAll.
            parms.Add(new SqlParameter("@GetAll", (bAssignedOnly ? 0 : 1)));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            // The manager id is only filled when there is a user who lacks the all-target-groups
            // function. A null user, or one with that function, gets a valueless parameter.
            parms.Add(((user != null) && (!user.HasFunction(Function.FcnIsAuthorizedForAllTGs))) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int));
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsTargetGroups;
                int result = dbAccess.GetDataSetRows(out dsTargetGroups, "sp_GetTargetGroupsByLibrary", parms);
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_GetTargetGroupsByLibrary", result);
                }
                return dsTargetGroups.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Applies a list of target groups to a library. A non-zero return code throws
        /// DatabaseException.
        /// </summary>
        public static void UpdateForLibrary(Guid library_id, String sZielgruppenAdd)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@library_id", library_id));
            // A null or empty list is sent as a typed VarChar parameter with no value.
            parms.Add((String.IsNullOrEmpty(sZielgruppenAdd)) ? new SqlParameter("@vchTarGrpsAdd", SqlDbType.VarChar) : new SqlParameter("@vchTarGrpsAdd", sZielgruppenAdd));
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsTargetGroups;
                int result = dbAccess.GetDataSetRows(out dsTargetGroups, "sp_ApplyTargetGroupsToLibrary", parms);
                
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_ApplyTargetGroupsToLibrary", result);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Returns the target groups of an item for a mandator, taking the first table with no
        /// return-code check.
        /// </summary>
        public static DataTable SelectByItem(Guid itemId, Guid mandatorId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@item_id", itemId));
            parms.Add(new SqlParameter("@mandator_id", mandatorId));
            DbAccess dbAccess = new DbAccess();

            try
            {
                return dbAccess.GetDataSetRows("sp_GetTargetGroupsForItem", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Lists the target groups assigned to an item as the current user may see them. It passes
        /// the user's mandator, its multi-mandator flag and the two rights flags.
        /// </summary>
        public static DataTable AssignedItemsTargetGroups(Guid item_id, AppUser user)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@item_id", item_id));
            parms.Add(new SqlParameter("@current_user_id", SqlDbType.Int){Value = user.UserId});
            parms.Add(new SqlParameter("@mandator_id", user.Mandator.Id));
            parms.Add(new SqlParameter("@multimandator", user.Mandator.TrainingsMultiMandator));
            parms.Add(new SqlParameter("@isAuthorizedForAllTargetGroups", (user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? 1 : 0)));
            parms.Add(new SqlParameter("@isAuthorizedForAllOUTargetGroups", (user.HasFunction(Function.FcnIsAuthorizedForAllTargetGroupOrgUnits) ? 1 : 0)));

            DbAccess dbAccess = new DbAccess();

            try
            {
                return dbAccess.GetDataSetRows("sp_GetItemAssignedTargetGroups", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Lists target groups for an education offer. The user id is only sent when it is greater
        /// than 0; otherwise it is a typed Int parameter with no value.
        /// </summary>
        public static DataTable SelectByEduOfferID(String eduOffer_id, Boolean onlyAssigned, AppUser user, Boolean onlyAssignedToUser = false)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@eduOffer_id", eduOffer_id));
            parms.Add(new SqlParameter("@onlyAssigned", (onlyAssigned ? 1 : 0)));
            parms.Add((user.UserId > 0) ? new SqlParameter("@user_id", user.UserId) : new SqlParameter("@user_id", SqlDbType.Int));
            parms.Add(new SqlParameter("@isAuthorizedForAllTargetGroups", (user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? 1 : 0)));
            parms.Add(new SqlParameter("@isAuthorizedForAllOUTargetGroups", (user.HasFunction(Function.FcnIsAuthorizedForAllTargetGroupOrgUnits) ? 1 : 0)));
            parms.Add(new SqlParameter("@onlyAssignedToUser", (onlyAssignedToUser ? 1 : 0)));
            DbAccess dbAccess = new DbAccess();

            try
            {
                return dbAccess.GetDataSetRows("sp_GetTargetGroupsByCurriculum", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Adds and removes target groups on an education offer in one procedure call, and returns
        /// the procedure's return code.
        /// </summary>
        public static int ApplyTargetGroupsToCurriculum(String id, String sZielgruppenRemove, String sZielgruppenAdd)
        {
            int result = 99;
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@eduOffer_id", id));
            parms.Add((String.IsNullOrEmpty(sZielgruppenAdd)) ? new SqlParameter("@vchTarGrpsAdd", SqlDbType.VarChar) : new SqlParameter("@vchTarGrpsAdd", sZielgruppenAdd));
            // Empty add or remove lists are each sent as a typed VarChar parameter with no value,
            // so one side can be changed without the other.
            parms.Add((String.IsNullOrEmpty(sZielgruppenRemove)) ? new SqlParameter("@vchTarGrpsRemove", SqlDbType.VarChar) : new SqlParameter("@vchTarGrpsRemove", sZielgruppenRemove));
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dsResult;
                result = dbAccess.GetDataSetRows(out dsResult, "sp_ApplyTargetGroupsToEduOffer", parms);                
            }
            finally
            {
                dbAccess.CloseConnection();
                // The cached search results for this offer are deleted in finally, so they are
                // dropped whether or not the call succeeded. new Guid(id) requires id to be a Guid
                // string.
                BOSearch.DeleteSearchResultsPhysical(new Guid(id));
            }
            return result;
        }


        public static DataTable GetTargetGroupsWithTests(Guid mandatorID, AppUser user)
        {
            DbAccess dbAccess = new DbAccess();
            
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandatorID));

            // For other callers the parameter is omitted entirely rather than sent without a
            // value.
            if ((user != null) && (!user.HasFunction(Function.FcnIsAuthorizedForAllTGs)))
            {
                parms.Add(new SqlParameter("@tgm_user_id", user.UserId));
            }


            try
            {
                return dbAccess.GetDataSetRows("sp_GetTargetGroupsWithTests", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        public static DataTable GetTestsForTargetGroup(Guid mandatorID, int languageID, int? targetGroupID)
        {
            DbAccess dbAccess = new DbAccess();
            
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandatorID));
            parms.Add(new SqlParameter("@language_id", languageID));
            if (targetGroupID != null)
            {
                parms.Add(new SqlParameter("@targetGroup_id", targetGroupID));
            }


            try
            {
                return dbAccess.GetDataSetRows("sp_GetTestsForTargetGroup", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Lists tests for several target groups passed as a comma-separated string. targetGroups
        /// must not be null, because Equals is called on it.
        /// </summary>
        public static DataTable GetTestsForTargetGroups(Guid mandatorID, int languageID, string targetGroups)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandatorID));
            // Both "" and "-1" send DBNull. Any other string is split and converted, so "4,9"
            // becomes the list [4, 9], which DbUtil.Param passes as one parameter.
            if (!targetGroups.Equals(string.Empty) && !targetGroups.Equals("-1"))
            {
                var tgIds = targetGroups.Split(',').Select(targetGroup => Convert.ToInt32(targetGroup)).ToList();
                parms.Add(DbUtil.Param("@targetGroups", tgIds));
            }
            else
                parms.Add(new SqlParameter("@targetGroups", DBNull.Value));
            parms.Add(new SqlParameter("@lang_id", languageID));

            try
            {
                return dbAccess.GetDataSetRows("sp_GetTestsForTargetGroups", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        public static DataTable GetTrainingsForTargetGroup(Guid mandatorID, int? targetGroupID)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandatorID));
            if (targetGroupID != null)
            {
                parms.Add(new SqlParameter("@targetGroup_id", targetGroupID));
            }


            try
            {
                return dbAccess.GetDataSetRows("sp_GetTrainingsForTargetGroup", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Turns a comma-separated id list into a comma-separated list of titles, with one
        /// SelectByID query per id.
        /// </summary>
        public static String GetListOfNames(AppUser user, String targetGroupList)
        {
            // Any occurrence of the text "-1" in the list returns the localized "all target
            // groups" string instead of individual titles.
            if (targetGroupList.Contains("-1"))
            {
                return user.ResourceString("AdminTool.Stats.AllTargetGroups");
            }

            String[] arrTargetGroups = targetGroupList.Split(',');
            String[] arrNames = new String[arrTargetGroups.Length];

            for (int index = 0; index < arrTargetGroups.Length; index++)
            {
                // SelectByID returns null for a missing group, so an unknown id makes this indexer
                // throw. A list "2,5" yields "TitleOf2, TitleOf5".
                arrNames[index] = SelectByID(arrTargetGroups[index])["title"].ToString();
            }
            return String.Join(", ", arrNames);
        }

        public static int GetUsersInTargetGroupsCount(List<int> targetGroups, Guid? mandantId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (mandantId.HasValue)
                parms.Add(new SqlParameter("@mandator_id", mandantId));
            parms.Add(DbUtil.Param("@vchTargetGroups", targetGroups));

            SqlParameter cntOutParam = new SqlParameter("@count", SqlDbType.Int);
            cntOutParam.Direction = ParameterDirection.Output;
            parms.Add(cntOutParam);

            using (var dbAccess = new DbAccess())
            {
                dbAccess.Execute("sp_GetUsersInTargetGroupsCount", parms);
                // The output value is read after Execute returns and converted with
                // Convert.ToInt32.
                return Convert.ToInt32(cntOutParam.Value);
            }
        }

        /// <summary>
        /// SelectByTestID
        /// </summary>
        /// <param name="test_id"></param>
        /// <returns>DataTable with target groups</returns>
        public static DataTable SelectByTestID(Guid test_id, AppUser user)
        {
            // Convenience overload that takes the mandator and user id from the AppUser.
            return SelectByTestID(test_id, user.MandantId, user.UserId);
        }

        /// <summary>
        /// Returns the target groups linked to a test for a mandator and user, as the first result
        /// table.
        /// </summary>
        public static DataTable SelectByTestID(Guid test_id, Guid mandantId, int userId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandantId));
            parms.Add(new SqlParameter("@test_id", test_id));
            parms.Add(new SqlParameter("@user_id", userId));
            DbAccess dbAccess = new DbAccess();
            try
            {
                return dbAccess.GetDataSetRows("sp_GetTargetGroupsByTest", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Lists target groups with expired tests for a mandator.
        /// </summary>
        public static DataTable GetTargetGroupsWithExpiredTests(Guid mandator_id)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            DbAccess dbAccess = new DbAccess();

            try
            {
                return dbAccess.GetDataSetRows("sp_GetTargetGroupsForExpiredTests", parms).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Returns the name shown to learners: titleForLearners when it is non-empty, otherwise
        /// title. An unknown id returns String.Empty, because SelectByID then gives null.
        /// </summary>
        public static String GetDisplayName(String id)
        {
            String sName = String.Empty;
            DataRow dr = SelectByID(id);

            if (dr != null)
            {
                sName = dr["titleForLearners"].ToString();
                if (String.IsNullOrEmpty(sName))
                {
                    sName = dr["title"].ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// Counts target groups of a mandator with a given name, excluding one id, through an
        /// output parameter.
        /// </summary>
        public static int GetTargetGroupCount4Name(Guid mandantId, int excludedId, string title)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandantId));
            parms.Add(new SqlParameter("@excluded_id", excludedId));
            // Trailing whitespace is trimmed before comparing, so "Sales  " is sent as "Sales". A
            // null title throws here.
            parms.Add(new SqlParameter("@descRole", title.TrimEnd()));
            var cntOutParam = new SqlParameter("@count", SqlDbType.Int) {Direction = ParameterDirection.Output};
            parms.Add(cntOutParam);

            using (var dbAccess = new DbAccess())
            {
                dbAccess.Execute("sp_GetTargetGroupCount4Name", parms);
                return Convert.ToInt32(cntOutParam.Value);
            }
        }

        /// <summary>
        /// Returns the managers table of a target group. Any exception is logged and swallowed, and
        /// the method then returns null.
        /// </summary>
        public static DataTable GetTargetGroupManagers(int targetGroup_id)
        {
            DbAccess dbAccess = new DbAccess();
            DataTable actualRow = null;
            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@targetGroup_id", targetGroup_id));
                actualRow = dbAccess.GetDataSetRows("sp_GetTargetGroupManagers", parms).Tables[0];
            }
            catch (Exception ex)
            {
                log.Error("Error getting Targetgroup Managers: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return actualRow;
        }

        /// <summary>
        /// Maps the managers table onto TargetGroupManager objects, with null from
        /// GetTargetGroupManagers turning into an empty list.
        /// </summary>
        public static List<TargetGroupManager> GetTargetGroupManagersList(int targetGroup_id)
        {
            var managersDt = GetTargetGroupManagers(targetGroup_id);
            if (managersDt == null)
                return new List<TargetGroupManager>();

            var managers = new List<TargetGroupManager>(); 
            foreach (DataRow row in managersDt.Rows)
            {
                // The column names user_id, Vorname, Nachname and descUserCn must match the
                // procedure's result; a missing column makes the indexer throw.
                managers.Add(new TargetGroupManager()
                {
                    Id = (int) row["user_id"],
                    FirstName = row["Vorname"].ToString(),
                    LastName = row["Nachname"].ToString(), 
                    LogonName = row["descUserCn"].ToString()
                });
            }

            return managers;
        }

        /// <summary>
        /// Lists users that hold the manager function, for one target group or for the whole
        /// mandator. Failures are logged and give null.
        /// </summary>
        public static DataTable GetUsersForTGMFunction(int? targetGroup_id, Guid mandator_id)
        {
            DbAccess dbAccess = new DbAccess();
            DataTable actualRow = null;
            // Non-positive ids become null: 0 and -1 both turn into null, 5 stays 5. A null id
            // stays null, because the lifted comparison is false.
            if (targetGroup_id <= 0)
            {
                targetGroup_id = null;    
            }
            
            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@targetGroup_id", targetGroup_id));
                parms.Add(new SqlParameter("@mandator_id", mandator_id));
                actualRow = dbAccess.GetDataSetRows("sp_GetUsersWithTgmFunction", parms).Tables[0];
            }
            catch (Exception ex)
            {
                log.Error("Error getting users for TGM function: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return actualRow;
        }

        /// <summary>
        /// Checks the manager relation through the scalar SQL function, run as a text query on a
        /// connection built from the connection string.
        /// </summary>
        public static bool IsUserTGManager(int user_id, int? targetGroup_id = null)
        {
            var param = new DynamicParameters(new
            {
                @user_id = user_id,
                @targetGroup_id = targetGroup_id
            });

            using (var conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();
                // QueryFirstOrDefault<bool> returns false when no row comes back. A null
                // targetGroup_id is passed through as a parameter to the function.
                return conn.QueryFirstOrDefault<bool>("SELECT dbo.fn_IsTGManager(@user_id, @targetGroup_id)",
                    commandType: CommandType.Text, commandTimeout: Database.CommandTimeout, param: param);
            }
        }


        /// <summary>
        /// Grants a user authorization on a target group. Errors are logged and swallowed, so the
        /// caller does not learn of a failure.
        /// </summary>
        public static void ApplyAuthorizedUserToTargetGroup(int user_id, int targetGroup_id, Boolean checkIfAuthorizedForAllTGs = false)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {              
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@user_id", user_id));
                parms.Add(new SqlParameter("@targetGroup_id", targetGroup_id));
                parms.Add(new SqlParameter("@checkIfAuthorizedForAllTGs", checkIfAuthorizedForAllTGs));
                dbAccess.Execute("sp_ApplyAuthorizedUserToTargetGroup", parms);
            }
            catch (Exception ex)
            {
                log.Error("Error applying authorized user " + user_id.ToString() + " to targetGroup " + targetGroup_id.ToString() + ": " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
                // All cached search results are deleted afterwards, whether or not the call
                // succeeded.
                BOSearch.DeleteSearchResultsPhysical();
            }
        }

        /// <summary>
        /// Revokes the authorization. Unlike the apply method, it logs the error and rethrows it,
        /// so the caller sees the failure.
        /// </summary>
        public static void RemoveAuthorizedUserFromTargetGroup(int user_id, int targetGroup_id)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@user_id", user_id));
                parms.Add(new SqlParameter("@targetGroup_id", targetGroup_id));               
                dbAccess.Execute("sp_RemoveAuthorizedUserFromTargetGroup", parms);
            }
            catch (Exception ex)
            {
                log.Error("Error removing authorized user " + user_id.ToString() + " from targetGroup " + targetGroup_id.ToString() + ": " + ex.Message);
                throw;
            }
            finally
            {
                dbAccess.CloseConnection();
                // Search results are cleared in finally here too, also when the exception is
                // rethrown.
                BOSearch.DeleteSearchResultsPhysical();
            }
        }

        /// <summary>
        /// Returns target groups for a user under an authorization value and manager id. Errors are
        /// logged and give null.
        /// </summary>
        public static DataTable GetTargetGroupsSpecifically(int user_id, int authorization, Guid mandator_id, int tgm_user_id)
        {
            DbAccess dbAccess = new DbAccess();
            DataTable actualRow = null;

            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@user_id", user_id));
                parms.Add(new SqlParameter("@authorization", authorization));
                parms.Add(new SqlParameter("@mandator_id", mandator_id));
                parms.Add(new SqlParameter("@tgm_user_id", tgm_user_id));
                actualRow = dbAccess.GetDataSetRows("sp_GetTargetGroupsSpecifically", parms).Tables[0];
            }
            catch (Exception ex)
            {
                log.Error("Error getting users for TGM function: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return actualRow;
        }

        /// <summary>
        /// Returns the target groups for the authorization screen. The manager id may be null, and
        /// errors are logged and give null.
        /// </summary>
        public static DataTable GetTargetGroupsForAuthorization(int user_id, bool authorizedOnly, int? tgm_user_id)
        {
            DbAccess dbAccess = new DbAccess();
            DataTable actualRow = null;

            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@user_id", user_id));
                parms.Add(new SqlParameter("@authorized_only", authorizedOnly));
                parms.Add(new SqlParameter("@tgm_user_id", tgm_user_id));
                actualRow = dbAccess.GetDataSetRows("sp_GetTargetGroupsForAuthorization", parms).Tables[0];
            }
            catch (Exception ex)
            {
                log.Error("Error getting users for TGM function: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return actualRow;
        }

        /// <summary>
        /// Builds a selection list for a dropdown or multi-select from the organisation-unit
        /// lookup, placing special entries with the keys -1 and 0 ahead of the real target groups.
        /// </summary>
        public static Dictionary<int, String> GetTargetGroupsForOrgUnits(List<Guid> orgUnitIds, AppUser user, Boolean includeOnlyOULeafManagers, Boolean multiSelect, Boolean ouAvailable)
        {
            DataTable dt = GetTargetGroupsForOrgUnits(orgUnitIds, user, includeOnlyOULeafManagers);
            Dictionary<int, String> result = new Dictionary<int, String>();
            if (dt.Rows.Count > 0)
            {
                // The "ignore target group" entry under -1 is only offered in single-select mode
                // when rows exist.
                if (!multiSelect)
                {
                    result.Add(-1, user.ResourceString("AdminTool.UserFilter.IgnoreTG"));
                }
                // The "no target group" entry under 0 needs either at least one organisation unit
                // together with ouAvailable, or the all-target-groups function.
                if ((((orgUnitIds.Count > 0) && ouAvailable)) || user.HasFunction(Function.FcnIsAuthorizedForAllTGs))
                {
                    result.Add(0, user.ResourceString("AdminTool.Users.NoTargetGroup"));
                }
            }
            else
            {
                // With no rows, only the -1 entry is added, whatever the mode. For example,
                // multiSelect true and an empty table give just {-1: ignore}.
                result.Add(-1, user.ResourceString("AdminTool.UserFilter.IgnoreTG"));
            }

            foreach (DataRow row in dt.Rows)
            {
                // The real groups follow the special entries. A row whose id were -1 or 0 would
                // collide with them and make Add throw.
                result.Add(CommonHelper.GetInt(row["id"], 0), row["title"].ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns target groups for the given organisation units, limited by the user's rights.
        /// Errors are logged and give null.
        /// </summary>
        public static DataTable GetTargetGroupsForOrgUnits(List<Guid> orgUnitIds, AppUser user, Boolean includeOnlyOULeafManagers)
        {
            DbAccess dbAccess = new DbAccess();
            DataTable actualRow = null;

            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@current_user_id", SqlDbType.Int){Value = user.UserId});
                parms.Add(new SqlParameter("@mandator_id", user.Mandator.Id));
                // The manager id is only sent for a user without the all-target-groups function;
                // otherwise it is a typed Int parameter with no value.
                parms.Add((user != null) && !(user.HasFunction(Function.FcnIsAuthorizedForAllTGs)) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int));
                // All organisation unit ids go into one parameter through DbUtil.Param.
                parms.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
                parms.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));
                actualRow = dbAccess.GetDataSetRows("sp_GetTargetGroupsForOrgUnits", parms).Tables[0];
            }
            catch (Exception ex)
            {
                log.Error("Error getting users for TGM function: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return actualRow;
        }

        /// <summary>
        /// Removes one user from one target group and records how and by whom the removal was done.
        /// The optional rule id is passed through.
        /// </summary>
        public static void RemoveUserFromTargetGroup(int userId, int targetGroupId, TgAssignmentType removingType, int? removingExecutedBy, Guid? ruleId = null)
        {
            var parms = new List<SqlParameter>()
            {
                new SqlParameter("@intUserId", SqlDbType.Int){Value = userId},
                new SqlParameter("@intTargetGroup", SqlDbType.Int){Value = targetGroupId},
                new SqlParameter("@rule_id", SqlDbType.UniqueIdentifier){Value = ruleId},
                new SqlParameter("@removingType", SqlDbType.Int){Value = removingType.GetHashCode()},
                new SqlParameter("@removingExecutedBy", SqlDbType.Int){Value = removingExecutedBy}
            };

            using (var dbAccess = new DbAccess())
            {
                dbAccess.Execute("sp_RemoveUserFromTargetGroup", parms);
            }
        }

        /// <summary>
        /// Runs the rule-assignment job, for one mandator or with a null mandator id. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public static void ExecuteJobTargetGroupAssignmentRules(Guid? mandatorId = null)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>()
                {
                    new SqlParameter("@input_mandator_id", SqlDbType.UniqueIdentifier){Value = mandatorId}
                };
                dbAccess.ExecuteNullableResult("sp_JobTargetGroupAssignmentRules", parms);
            }
            catch (Exception ex)
            {
                log.Error("Error in sp_JobTargetGroupAssignmentRules: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Re-evaluates the assignment rules for a single user of a mandator. Exceptions are logged
        /// and swallowed.
        /// </summary>
        public static void UpdateUserTargetGroupAssignmentByRules(Guid mandatorId, int user_id)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>()
                {
                    new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier){Value = mandatorId},
                    new SqlParameter("@user_id", SqlDbType.Int){Value = user_id}
                };
                dbAccess.ExecuteNullableResult("sp_UpdateUserTargetGroupAssignmentByRules", parms);
            }
            catch (Exception ex)
            {
                log.Error("Error in sp_UpdateUserTargetGroupAssignmentByRules: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Short overload that disables the extra filters: -1 for enabled, an empty modifier and -1
        /// for exclusive.
        /// </summary>
        public static DataTable GetTargetGroupAssignmentRules(string filter, Guid mandator_id, 
            string sortBy, bool sortAscending, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            return GetTargetGroupAssignmentRules(filter, mandator_id, sortBy, sortAscending, cursorPos, maxRecords,
                ref maxRecordsInDatabase, -1, string.Empty, -1);
        }

        /// <summary>
        /// Pages through the assignment rules of a mandator. On any exception it logs the message
        /// and returns null; on success it returns the first table.
        /// </summary>
        public static DataTable GetTargetGroupAssignmentRules(string filter, Guid mandator_id, string sortBy, bool sortAscending,
            int cursorPos, int? maxRecords, ref int maxRecordsInDatabase, int filterEnabled, string filterModifiedBy, int filterExclusive)
        {
            DbAccess dbAccess = new DbAccess();
            DataTable actualRow = null;

            try
            {
                var parms = new List<SqlParameter>();
                // An empty filter is sent as a typed NVarChar parameter with no value; a non-empty
                // filter is sent unchanged.
                if (string.IsNullOrEmpty(filter))
                    parms.Add(new SqlParameter("@filter", SqlDbType.NVarChar));
                else
                    parms.Add(new SqlParameter("@filter", filter));

                parms.Add(new SqlParameter("@mandator_id", mandator_id));
                parms.Add(new SqlParameter("@sortBy", sortBy));
                parms.Add(new SqlParameter("@sortOrder", (sortAscending ? 0 : 1)));
                parms.Add(new SqlParameter("@cursorPos", cursorPos));
                parms.Add(new SqlParameter("@maxRecords", maxRecords));
                parms.Add(new SqlParameter("@filterEnabled", filterEnabled));
                parms.Add(new SqlParameter("@filterExclusive", filterExclusive));
                if (string.IsNullOrEmpty(filterModifiedBy))
                    parms.Add(new SqlParameter("@filterModifiedBy", SqlDbType.NVarChar));
                else
                    parms.Add(new SqlParameter("@filterModifiedBy", filterModifiedBy));
                // The total row count comes back through this output parameter and is written to
                // the ref argument after the call.
                SqlParameter paramMaxRecordsInDatabase = new SqlParameter("@maxRecordsInDatabase", maxRecordsInDatabase);
                paramMaxRecordsInDatabase.Direction = ParameterDirection.Output;
                parms.Add(paramMaxRecordsInDatabase);

                var ds = dbAccess.GetDataSetRows("sp_GetTargetGroupAssignmentRules", parms);
                // Read only after GetDataSetRows has returned, then parsed from its string form.
                maxRecordsInDatabase = int.Parse(paramMaxRecordsInDatabase.Value.ToString());
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                log.Error("Error getting target group assignment rules: " + ex.Message);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return actualRow;
        }

        /// <summary>
        /// Returns the whole DataSet for one rule, so callers can read every table the procedure
        /// returns.
        /// </summary>
        public static DataSet GetTargetGroupAssignmentRule(Guid ruleId)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@ruleId", ruleId));
                DataSet dsRules = null;
                dbAccess.GetDataSetRowsNullableResult(out dsRules, "sp_GetTargetGroupAssignmentRule", parms);
                return dsRules;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Counts the assignments made by the given rules, with the list passed as one parameter
        /// and the scalar converted by GetInt.
        /// </summary>
        public static int GetCountOfTargetGroupAssignmentsByRules(List<Guid> ruleIds)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>()
                {
                    DbUtil.Param("@ruleIds", ruleIds),
                };
                return dbAccess.ExecuteScalar("sp_GetCountOfTargetGroupAssignmentsByRules", parms).GetInt();
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns true only when Execute gives 1 for the given rule ids.
        /// </summary>
        public static bool IsExistingAnyOfTargetGroupAssignmentRules(List<Guid> ruleIds)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>()
                {
                    DbUtil.Param("@ruleIds", ruleIds),
                };
                return dbAccess.Execute("fn_IsExistingAnyOfTargetGroupAssignmentRules", parms) == 1;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Previews the users a rule would match, paged, with the total returned through
        /// maxRecordsInDatabase.
        /// </summary>
        public static DataTable GetTargetGroupAssignmentRulePreview(Guid mandator_id, string query, string filter,
            string filterBy, string filterId, string filterDepartment, string sortBy, bool sortAscending, 
            int cursorPos, int maxRecords, ref int maxRecordsInDatabase)
        {
            DbAccess dbAccess = new DbAccess();
            if (!string.IsNullOrEmpty(filter))
            {
                // The filter is upper-cased before it is split into the two search patterns below.
                filter = filter.ToUpper();
            }
            // SplitSeachPattern yields two parts, sent as @pattern1 and @pattern2.
            var splittedPatterns = filter.SplitSeachPattern();
            try
            {
                var parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@mandator_id", mandator_id));
                parms.Add(new SqlParameter("@query", query));
                parms.Add(new SqlParameter("@pattern1", splittedPatterns.Item1));
                parms.Add(new SqlParameter("@pattern2", splittedPatterns.Item2));
                parms.Add(new SqlParameter("@filterBy", filterBy));
                parms.Add(new SqlParameter("@filterId", filterId));
                parms.Add(new SqlParameter("@filterDepartment", filterDepartment));
                parms.Add(new SqlParameter("@sortBy", sortBy));
                parms.Add(new SqlParameter("@sortAscending", (sortAscending ? 1 : 0)));
                parms.Add(new SqlParameter("@cursorPos", cursorPos));
                parms.Add(new SqlParameter("@maxRecords", maxRecords));
                var paramMaxRecordsInDatabase = new SqlParameter("@maxRecordsInDatabase", SqlDbType.Int);
                paramMaxRecordsInDatabase.Direction = ParameterDirection.Output;
                parms.Add(paramMaxRecordsInDatabase);

                DataSet dsUsers = null;
                dbAccess.GetDataSetRowsNullableResult(out dsUsers, "sp_GetTargetGroupAssignmentRulePreview", parms);
                // The total comes from the output parameter through GetInt and is assigned before
                // the table is returned.
                maxRecordsInDatabase = paramMaxRecordsInDatabase.Value.GetInt();
                return dsUsers.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Inserts or updates a rule on the caller's transaction and returns the id of the new or
        /// updated rule. Writing the rule's queries, conditions and target groups with the Save
        /// methods below on the same transaction lets them commit or roll back together.
        /// </summary>
        public static Guid SaveTargetGroupAssignmentRule(AppUser currentUser, Guid mandator_id, Guid? id, string title,
            string description, bool isEnabled, bool exclusive, Guid? query_id, string sqlQuery, SqlTransaction sqlTransaction)
        {
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@id", id));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@title", title));
            parms.Add(new SqlParameter("@description", description));
            parms.Add(new SqlParameter("@isEnabled", (isEnabled ? 1 : 0)));
            parms.Add(new SqlParameter("@exclusive", (exclusive ? 1 : 0)));
            parms.Add(new SqlParameter("@query_id", query_id));
            if (!string.IsNullOrEmpty(sqlQuery))
                parms.Add(new SqlParameter("@sqlQuery", sqlQuery));
            parms.Add(new SqlParameter("@current_user_id", currentUser.UserId));

            // DbAccess runs on the transaction's own connection, so this statement belongs to the
            // caller's unit of work.
            var dbAccess = new DbAccess(sqlTransaction.Connection, sqlTransaction);
            try
            {
                DataSet dsResult;
                var returnValue = dbAccess.GetDataSetRows(out dsResult, "sp_SaveTargetGroupAssignmentRule", parms);
                Guid newOrUpdatedId = Guid.Empty;
                // The id is taken from the first cell of the first row, and only when exactly one
                // table with at least one row comes back. Otherwise it stays Guid.Empty.
                if ((dsResult != null) && (dsResult.Tables.Count == 1)
                                       && (dsResult.Tables[0].Rows.Count > 0))
                    newOrUpdatedId = CommonHelper.GetGuid(dsResult.Tables[0].Rows[0][0]);
                // A non-zero return code throws, so the id read above is only returned on success.
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_SaveTargetGroupAssignmentRule", returnValue);
                }

                return newOrUpdatedId;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Moves the given rules to a page of the filtered rule list. A null list throws
        /// ArgumentNullException and an empty list returns without touching the database.
        /// </summary>
        public static void MoveTargetGroupAssignmentRulesToPage(List<Guid> items, Guid mandator_id, 
            string filter, int filterEnabled, string filterModifiedBy, int pageIndex, int pageSize)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (items.Count == 0)
                return;

            var parms = new List<SqlParameter>() {DbUtil.Param("@items", items)};
            parms.Add(new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier){Value = mandator_id});
            parms.Add(new SqlParameter("@sortOrder", SqlDbType.Int){Value = 0});
            // A filterEnabled of -1 means no filter and is sent as a null int. Any other value is
            // sent as is.
            parms.Add(new SqlParameter("@filterEnabled", SqlDbType.Int){Value = (filterEnabled == -1 ? (int?)null : filterEnabled)});
            // Both text filters are sent as NVarChar limited to 256 characters.
            parms.Add(new SqlParameter("@filter", SqlDbType.NVarChar, 256){Value = filter});
            parms.Add(new SqlParameter("@filterModifiedBy", SqlDbType.NVarChar, 256){Value = filterModifiedBy});
            parms.Add(new SqlParameter("@pageIndex", SqlDbType.Int){Value = pageIndex});
            parms.Add(new SqlParameter("@pageSize", SqlDbType.Int){Value = pageSize});
            
            using (var dbAccess = new DbAccess())
            {
                dbAccess.Execute("sp_MoveRulesToPage", parms);
            }
        }

        /// <summary>
        /// Moves the given rules to a new position in the order. Returns true when Execute gives 0.
        /// </summary>
        public static bool MoveTargetGroupAssignmentRule(List<Guid> tgRules, Guid mandator_id, int newIndex)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>();
                parms.Add(DbUtil.Param("@tgRules", tgRules));
                parms.Add(new SqlParameter("@mandator_id", mandator_id));
                parms.Add(new SqlParameter("@newIndex", newIndex));
                return (dbAccess.Execute("sp_ReorderTargetGroupAssignmentRules", parms) == 0);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Deletes a rule and returns true when Execute gives 0.
        /// </summary>
        public static bool DeleteTargetGroupAssignmentRulePhysical(Guid rule_id)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@rule_id", rule_id));

                return (dbAccess.Execute("sp_DeleteTargetGroupAssignmentRulePhysical", parms) == 0);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Saves one query node of a rule, with its parent and logical operator, on the caller's
        /// transaction. A non-zero code throws.
        /// </summary>
        public static void SaveTargetGroupAssignmentQuery(Guid id, Guid? parent_id, string logicalOperator, SqlTransaction sqlTransaction)
        {
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@id", id));
            parms.Add(new SqlParameter("@parent_id", parent_id));
            parms.Add(new SqlParameter("@logicalOperator", logicalOperator));
            var dbAccess = new DbAccess(sqlTransaction.Connection, sqlTransaction);
            try
            {
                int returnValue = dbAccess.Execute("sp_SaveTargetGroupAssignmentQuery", parms);
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_SaveTargetGroupAssignmentQuery", returnValue);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Saves one user condition of a rule query at a given sort position, on the caller's
        /// transaction. A non-zero code throws DatabaseException.
        /// </summary>
        public static void SaveTargetGroupAssignmentUserCondition(Guid query_id, 
            UserCondition condition, int sortOrder, SqlTransaction sqlTransaction)
        {
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@id", condition.Id));
            parms.Add(new SqlParameter("@query_id", query_id));
            parms.Add(new SqlParameter("@fieldName", condition.FieldName));
            // The field type enum is cast to its integer value for the procedure.
            parms.Add(new SqlParameter("@fieldType", (int)condition.FieldType));
            parms.Add(new SqlParameter("@fieldStart", condition.FieldStart));
            parms.Add(new SqlParameter("@fieldEnd", condition.FieldEnd));
            parms.Add(new SqlParameter("@operator", condition.ConditionOperator));
            parms.Add(new SqlParameter("@value", condition.Value));
            parms.Add(new SqlParameter("@sortOrder", sortOrder));

            var dbAccess = new DbAccess(sqlTransaction.Connection, sqlTransaction);
            try
            {
                int returnValue = dbAccess.Execute("sp_SaveTargetGroupAssignmentUserCondition", parms);
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_SaveTargetGroupAssignmentUserCondition", returnValue);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Links a target group entry to a rule at a sort position, on the caller's transaction.
        /// </summary>
        public static void SaveTargetGroupAssignmentTargetGroup(Guid id, Guid rule_id, int sortOrder, SqlTransaction sqlTransaction)
        {
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@id", id));
            parms.Add(new SqlParameter("@rule_id", rule_id));
            parms.Add(new SqlParameter("@sortOrder", sortOrder));
            var dbAccess = new DbAccess(sqlTransaction.Connection, sqlTransaction);
            try
            {
                int returnValue = dbAccess.Execute("sp_SaveTargetGroupAssignmentTargetGroup", parms);
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_SaveTargetGroupAssignmentTargetGroup", returnValue);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Saves one condition of such a target group entry, with its title and field range, on the
        /// caller's transaction.
        /// </summary>
        public static void SaveTargetGroupAssignmentTargetGroupCondition(Guid group_id, 
            TargetGroupCondition tgc, int sortOrder, SqlTransaction sqlTransaction)
        {
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@id", tgc.Id));
            parms.Add(new SqlParameter("@group_id", group_id));
            parms.Add(new SqlParameter("@title", tgc.Title));
            parms.Add(new SqlParameter("@fieldName", tgc.FieldName));
            parms.Add(new SqlParameter("@fieldStart", tgc.FieldStart));
            parms.Add(new SqlParameter("@fieldEnd", tgc.FieldEnd));
            parms.Add(new SqlParameter("@sortOrder", sortOrder));
            var dbAccess = new DbAccess(sqlTransaction.Connection, sqlTransaction);
            try
            {
                int returnValue = dbAccess.Execute("sp_SaveTargetGroupAssignmentTargetGroupCondition", parms);
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_SaveTargetGroupAssignmentTargetGroupCondition", returnValue);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Matches the given target group titles against the target groups of the mandator.
        /// Titles without a match are contained with the value null.
        /// </summary>
        /// <param name="targetGroupTitles"></param>
        /// <returns></returns>
        public static Dictionary<string, int?> MatchTargetGroupsByTitle(List<string> targetGroupTitles,
           Guid mandatorId)
        {
            // Result map from each returned title to its target group id, or null when the
            // function found no match for that title.
            var retVal = new Dictionary<string, int?>();

            const string TvfName = "fn_MatchTargetGroupsByTitle";

            var parms = new List<SqlParameter>
            {
                DbUtil.Param("@targetGroupsToMatch", targetGroupTitles),
                new SqlParameter("@mandatorId", SqlDbType.UniqueIdentifier){Value = mandatorId}
            };

            using (var dbAccess = new DbAccess())
            {
                DataSet dsMatches;
                // The titles go to a table-valued function rather than a stored procedure, so a
                // dedicated DbAccess call is used.
                dbAccess.GetDataSetRowsForTableValuedFunction(out dsMatches, TvfName, parms);
                foreach (DataRow row in dsMatches.Tables[0].Rows)
                {
                    // Add throws ArgumentException if the function returns the same title twice.
                    retVal.Add(row.Field<string>("targetGroupName"),row.Field<int?>("targetGroupId"));
                }
            }

            return retVal;
        }


        /// <summary>
        /// Returns the single options row for a mandator, or null when the procedure returns no
        /// rows.
        /// </summary>
        public static DataRow GetTargetGroupAssignmentOptions(Guid mandator_id)
        {
            DbAccess dbAccess = new DbAccess();
            try
            {
                var parms = new List<SqlParameter>();
                parms.Add(new SqlParameter("@mandator_id", mandator_id));
                DataSet dsOptions = null;
                dbAccess.GetDataSetRowsNullableResult(out dsOptions, "sp_GetTargetGroupAssignmentOptions", parms);
                return (dsOptions.Tables[0].Rows.Count > 0 ? dsOptions.Tables[0].Rows[0] : null);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Saves the rule-execution options of a mandator. The booleans are sent as 1/0 and a
        /// non-zero return code throws.
        /// </summary>
        public static void SaveTargetGroupAssignmentOptions(Guid mandator_id, AdminTargetGroupAssignmentOptionsModel model)
        {
            var parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@createTargetGroups", (model.CreateTargetGroups ? 1 : 0)));
            parms.Add(new SqlParameter("@assignUsers", (model.AssignUsers ? 1 : 0)));
            parms.Add(new SqlParameter("@unAssignUsers", (model.UnassignUsers ? 1 : 0)));
            // The frequency enum is sent as its integer, for example Daily 0, Weekly 1, Monthly 2.
            parms.Add(new SqlParameter("@executionFrequency", (int)model.ExecutionFrequency));
            parms.Add(new SqlParameter("@eachTime", model.EachTime));
            parms.Add(new SqlParameter("@dayOfWeek", model.DaysOfWeek));
            parms.Add(new SqlParameter("@dayOfMonth", model.DayOfMonth));
            parms.Add(new SqlParameter("@firstLast", model.FirstLast));
            parms.Add(new SqlParameter("@overrideUserImport", (model.OverrideUserImport ? 1 : 0)));
            parms.Add(new SqlParameter("@overrideManual", (model.OverrideManual ? 1 : 0)));

            var dbAccess = new DbAccess();
            try
            {
                DataSet dsResult;
                int returnValue = dbAccess.GetDataSetRows(out dsResult, "sp_SaveTargetGroupAssignmentOptions", parms);
                if (returnValue != 0)
                {
                    throw new Exceptions.DatabaseException("sp_SaveTargetGroupAssignmentOptions", returnValue);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }
        #endregion public

        #endregion Methods
        /// <summary>
        /// Values without an explicit number continue from the one before, so Weekly is 1 and
        /// Monthly is 2.
        /// </summary>
        [Serializable]
        public enum RuleExecutionFrequency
        {
            Daily = 0,
            Weekly,
            Monthly
        }
        /// <summary>
        /// OnlyAssign takes the next value, 1.
        /// </summary>
        [Serializable]
        public enum AssignmentRuleMode
        {
            AssignAndRemove = 0,
            OnlyAssign
        }

        /// <summary>
        /// Bit flags, so days combine with bitwise OR: Monday | Friday is 17, and a value can be
        /// tested with HasFlag.
        /// </summary>
        [Flags]
        public enum Days
        {
            None = 0,
            Monday = 1,
            Tuesday = 2,
            Wednesday = 4,
            Thursday = 8,
            Friday = 16,
            Saturday = 32,
            Sunday = 64,
            /// <summary>
            /// 32 + 64 = 96, the two weekend bits together.
            /// </summary>
            Weekend = Saturday + Sunday,
            /// <summary>
            /// 1 + 2 + 4 + 8 + 16 = 31, the five weekday bits together.
            /// </summary>
            Weekdays = Monday + Tuesday + Wednesday + Thursday + Friday
        }

        #region inner types

        /// <summary>
        /// Assignment context record of rights and ownership at the time assignment is requested.
        /// </summary>
        public class TargetGroupAssignment
        {
            /// <summary>
            /// Created on first access through Functions, so a TargetGroupAssignment never hands
            /// out a null Functions object.
            /// </summary>
            private AssigmentFunctions _functionCheck;
            /// <summary>
            /// The two lists are created once and never replaced. Their setters copy the values in,
            /// so the getters always return the same list instance.
            /// </summary>
            private List<Guid> _adminOUs = new List<Guid>();
            private List<Guid> _editOUs = new List<Guid>();

            /// <summary>
            /// Browsing constructor
            /// </summary>
            public TargetGroupAssignment()
            {}

            /// <summary>
            /// Constructor with user requesting assignment
            /// </summary>
            /// <param name="adminUser"></param>
            public TargetGroupAssignment(AppUser adminUser)
            {
                // A null adminUser leaves every member at its default, like the parameterless
                // constructor.
                if (adminUser != null)
                {
                    AdminUser = adminUser.UserId;
                    AdminMandator = adminUser.MandantId;
                    // Copied into the existing list by the AdminOUs setter rather than stored by
                    // reference.
                    AdminOUs = adminUser.OrganisationUnits;
                    Functions.AuthorizedForAllTargetGroups = adminUser.HasFunction(Function.FcnIsAuthorizedForAllTGs);
                    Functions.AuthorizedForAllOrgUnits = adminUser.HasFunction(Function.FcnIsAuthorizedForAllOrgUnits);
                    Functions.AuthorizedForAllOUTargetGroups = adminUser.HasFunction(Function.FcnIsAuthorizedForAllTargetGroupOrgUnits);
                }
            }

            #region service/administration user view of assignment process

            /// <summary>
            /// User requesting assignment
            /// </summary>
            public int AdminUser { get; set; }

            /// <summary>
            /// OrganizationUnits of the admin user requesting the assignment.  May be blank if administrator
            /// is exempt from OU restrictions.
            /// </summary>
            public List<Guid> AdminOUs
            {
                get { return _adminOUs; }
                set
                {
                    // Clearing and then adding copies the caller's items. Later changes to the
                    // caller's list do not reach this object, and assigning null yields an empty
                    // list.
                    _adminOUs.Clear();
                    if (value != null)
                    {
                        _adminOUs.AddRange(value);
                    }
                }
            }

            /// <summary>
            /// Admin user mandator
            /// </summary>
            public Guid AdminMandator{ get; set; }

            #endregion service/administration user review assignment

            #region end user editting assignment

            /// <summary>
            /// The target user the assignment is for.  if null, then browsing
            /// group assignments. If not null, then requesting edit context to
            /// update the users assignment
            /// </summary>
            public int? EditUser { get; set; }
           
            /// <summary>
            /// Organization units of the selected user
            /// </summary>
            public List<Guid> EditOUs
            {
                get { return _editOUs; }
                set
                {
                    // Same copy semantics as AdminOUs: the items are copied in, and null leaves
                    // the list empty.
                    _editOUs.Clear();
                    if (value != null)
                    {
                        _editOUs.AddRange(value);
                    }
                }
            }

            #endregion end user editting assignment

            #region assignment dependent functions checks

            /// <summary>
            ///  Functional checks of the admin user
            /// </summary>
            public AssigmentFunctions Functions
            {
                get
                {
                    // Lazily creates the flags object so that it can be set or read without prior
                    // setup.
                    if (_functionCheck == null)
                    {
                        _functionCheck = new AssigmentFunctions();
                    }
                    return _functionCheck;
                }
            }

            /// <summary>
            /// Three independent flags, filled from the admin user's functions in the constructor
            /// and read by the assignment queries.
            /// </summary>
            public class AssigmentFunctions
            {
                /// <summary>
                /// Authorization functions
                /// </summary>

                public Boolean AuthorizedForAllTargetGroups { get; set; }

                public Boolean AuthorizedForAllOrgUnits { get; set; }

                public Boolean AuthorizedForAllOUTargetGroups { get; set; }

            } // public class TargetGroupAssignment.AssigmentFunctions

            #endregion assignment dependent functions checks
        } // TargetGroupAssignment
        #endregion inner types



        /// <summary>
        /// Gets the target group.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="appUser"></param>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public TargetGroup GetTargetGroup(Guid id, IAppUser appUser, int? version)
        {
            // Loads one version of a target group by its versioning id. A null version is passed
            // to the procedure as null, and the result is null when no row is found.
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                var result = conn.QueryFirstOrDefault<TargetGroup>("sp_GetTargetGroup", new { versioning_id = id, version }, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                return result;
            }
        }

        /// <summary>
        /// Creates a temporary version of the target group through a procedure. The procedure
        /// returns the id and version through input/output parameters, which are written back onto
        /// the same object.
        /// </summary>
        public Result<TargetGroup> CreateTempVersion(TargetGroup targetGroup)
        {
            var sp = "sp_CreateTargetGroupTempVersion";
            
            var parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("versioning_id", SqlDbType.UniqueIdentifier) {Value = targetGroup.VersioningId});
            // Title must not be null, because TrimEnd is called on it directly. The learners title
            // uses ?. and stays null when absent.
            var newTitle = targetGroup.Title.TrimEnd();
            var newTitleForLearnersAdmin = targetGroup.TitleForLearnersAdmin?.TrimEnd();
            parms.Add(new SqlParameter("@title", newTitle));
            parms.Add(new SqlParameter("@titleForLearners", newTitleForLearnersAdmin));
            parms.Add(new SqlParameter("@description", targetGroup.Description));
            parms.Add(new SqlParameter("@mandator_id", targetGroup.MandatorId));
            parms.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = targetGroup.UserId });
            // Both flags are sent as 1/0; the first as Bit, the second as Int.
            parms.Add(new SqlParameter("@visibleOnStartPage", SqlDbType.Bit, 1) { Value = (targetGroup.VisibleOnStartPage ? 1 : 0) });
            parms.Add(new SqlParameter("@noTestExpirationAlert", SqlDbType.Int, 1) { Value = (targetGroup.NoTestExpirationAlert ? 1 : 0) });
            parms.Add(new SqlParameter("@owner_id", targetGroup.OwnerId));
            parms.Add(new SqlParameter("@right_global", (int)targetGroup.RightGlobal));
            // Sent with the current id and overwritten by the procedure. The value is copied back
            // onto targetGroup further down.
            var tgIdParameter = new SqlParameter("id", SqlDbType.Int)
            {
                Value = targetGroup.Id,
                Direction = ParameterDirection.InputOutput
            };
            parms.Add(tgIdParameter);
            var versionParaemter = new SqlParameter("version", SqlDbType.Int)
            {
                Value = targetGroup.Version,
                Direction = ParameterDirection.InputOutput
            };
            parms.Add(versionParaemter);
            using (var dbAccess = new DbAccess())
            {
                int retValue;
                try
                {
                    retValue = dbAccess.Execute(sp, parms);
                }
                catch (SqlException)
                {
                    return Result.Fail<TargetGroup>($"SqlException occurred calling {sp}, check the log for details.");
                }

                // A non-zero return code also fails, again without touching the object.
                if (retValue != 0)
                {
                    return Result.Fail<TargetGroup>($"Call to {sp} failed with return value {retValue}");
                }
            }

            // Only after success is a returned version parsed and stored. DBNull leaves the old
            // version in place.
            if (versionParaemter != null && versionParaemter.Value != DBNull.Value)
            {
                targetGroup.Version = Int32.Parse(versionParaemter.Value.ToString());
            }

            if (tgIdParameter != null && tgIdParameter.Value != DBNull.Value)
            {
                targetGroup.Id = Int32.Parse(tgIdParameter.Value.ToString());
            }

            // Returns the same instance that was passed in, now carrying the id and version set by
            // the procedure.
            return Result.Ok(targetGroup);
        }

        /// <summary>
        /// Deletes a temporary version of a target group through the shared version helper and
        /// reports whether that call succeeded.
        /// </summary>
        public bool RemoveTempVersion(Guid id, int version)
        {
            return DataAccess.DbVersionData.DeleteTempVersion(id, version, TableConstants.TargetGroup, "versioning_id").Success;
        }

        /// <summary>
        /// Creates a temporary version of a target group's organisation-unit permissions and stores
        /// the new version number on the passed object.
        /// </summary>
        public Result<TargetGroupOUPermission> CreateOUPermissionsTempVersion(TargetGroupOUPermission targetGroupOUPermissions)
        {
            var sp = "sp_CreateTargetGroupOUPermissionTempVersion";
            var param = new DynamicParameters(new
            {
                targetGroupid = targetGroupOUPermissions.TargetGroupVersioningId,
                @ouIds = targetGroupOUPermissions.Permissions.ConvertPairsToDataTable("key","value").AsTableValuedParameter("dbo.typeGuidIntPairs")
            });
            // The new version comes back through this output parameter.
            param.Add("@version", dbType: DbType.Int32, direction: ParameterDirection.Output);
            int? version = null;
            // The connection is not opened explicitly; Dapper opens a closed connection for the
            // call and closes it again.
            using (var connection = Database.CreateConnection())
            {
                try
                {
                    connection.Query(sp, commandType: CommandType.StoredProcedure, param: param,
                        commandTimeout: Database.CommandTimeout);
                    version = param.Get<Int32>("@version");
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in CreateOUPermissionsTempVersion: " + ex);
                    return Result.Fail<TargetGroupOUPermission>(
                        $"SqlException occurred calling {sp}, check the log for details.");
                }
                // This line is only reached when the query and the read of @version both
                // succeeded, so version has been assigned.
                targetGroupOUPermissions.Version = (int)version;
                return Result.Ok(targetGroupOUPermissions);
            }
        }

        /// <summary>
        /// Deletes a temporary permissions version through the shared helper. It passes the
        /// permissions table and its versioning column.
        /// </summary>
        public bool RemoveOUPermissionsTempVersion(Guid id, int version)
        {
            return DataAccess.DbVersionData.DeleteTempVersion(id, version, TableConstants.TargetGroupsOUPermissions, "targetGroupVersioning_id")
                   .Success;
        }

        /// <summary>
        /// Maps target group ids to their titles through one procedure call, with all ids passed as
        /// a single parameter.
        /// </summary>
        public static Dictionary<int, string> GetTargetGroupTitlesForIds(IEnumerable<int> targetGroupIds, Func<string, string> localizer)
        {
            var retVal = new Dictionary<int, string>();
            var dba = new DbAccess();
            var sqlParams = new List<SqlParameter>();
            sqlParams.Add(DbUtil.Param("@targetGroup_ids", targetGroupIds));
            
            try
            {
                var tgl = dba.GetDataSetRows("GetTargetGroupTitlesForIds", sqlParams).Tables[0];
                if (tgl.Rows.Count > 0)
                {
                    foreach (DataRow tg in tgl.Rows)
                    {
                        // Add throws ArgumentException if the same id appears twice in the result.
                        retVal.Add((int)tg["id"], (string)tg["title"]);
                    }
                }
            }
            finally
            {
                dba.CloseConnection();
            }

            return retVal;
        }
    }
}
