/*
 * Static user lookups for the partial class BOUser, each of which fills a list of SqlParameter
 * values, runs one stored procedure and hands back a row, table, DataSet, flag or Result. Most
 * methods open a DbAccess, call GetDataSetRows, use the first table and close the connection in a
 * finally block or using block, so the connection is released even when the call throws.
 * GetUsersByMail instead runs Dapper on a connection from Database.CreateConnection. The paged
 * queries return a total row count through a ref argument, read either from a recordsInDatabase
 * column of the first row or from an InputOutput parameter after the procedure has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using log4net;

using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.Enums;
using Microsoft.Identity.Client;
using System.Linq;
using Veldabex.DataAccess;
using Dapper;
using Veldabex.Core.DTO;
using Veldabex.Core;
#pragma warning disable CS1717

namespace Veldabex.BizObjects
{
    //#################################################################################
    /// <summary>
    /// BizObject object with complex database functionality.
    /// The BizObjects encapsulates CRUD functions for the entity given in the class name.
    /// Functions operating on complex data models, filters, and pagination will be implement directly in this class </summary>
    // ################################################################################
    public partial class BOUser : DataAccess.IApiUserData
    {
        internal static DataRow GetSpecialUser(string userName, Guid mandantId, UserType type)
        {
            // Stays null when the procedure returns no DataSet, no table or no rows, so callers
            // must check for null.
            DataRow retVal = null;
            DbAccess db = new DbAccess();
            List<SqlParameter> aListArgs = new List<SqlParameter>();
            aListArgs.Add(new SqlParameter("@userName", userName));
            aListArgs.Add(new SqlParameter("@mandant_id", mandantId));
            aListArgs.Add(new SqlParameter("@userType", type.GetHashCode().ToString()));
            try
            {
                // Only the first row of the first table is used, and any further matches are
                // ignored.
                DataSet ds = db.GetDataSetRows("sp_GetSpecialUser", aListArgs);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    retVal = ds.Tables[0].Rows[0];
                }
            }
            finally
            {
                // Runs whether or not GetDataSetRows throws, so the connection is closed on every
                // path. The returned DataRow still refers to its DataTable after this.
                db.CloseConnection();
            }
            return retVal;

        }

        /// <summary>
        /// The register number is trimmed before it is sent, so a null registerNumber throws before
        /// any database call.
        /// </summary>
        public static bool SelectByRegisterNumber(string registerNumber, Guid mandatorId, out int internalUserId)
        {
            List<SqlParameter> aListArgs = new List<SqlParameter>();
            // Set before any work so the out value is 0 on every path that does not find a single
            // match.
            internalUserId = 0;
            aListArgs.Add(new SqlParameter("@registerNumber", registerNumber.Trim()));
            aListArgs.Add(new SqlParameter("@mandator_id", mandatorId));
            DbAccess db = new DbAccess();
            try
            {
                DataSet users = null;
                db.GetDataSetRows(out users, "sp_GetUserByRegisterNumber", aListArgs);
                // Exactly one row is required. Both zero rows and several rows leave
                // internalUserId at 0, so an ambiguous register number counts as not found.
                if (users != null && users.Tables != null && users.Tables.Count > 0 && users.Tables[0].Rows.Count == 1)
                {
                    // int.Parse throws if user_id comes back as DBNull, because its ToString is an
                    // empty string.
                    internalUserId = int.Parse(users.Tables[0].Rows[0]["user_id"].ToString());
                }
            }
            finally
            {
                db.CloseConnection();
            }
            // Success means a positive id, so a row whose user_id is 0 or negative is also
            // reported as not found.
            return (internalUserId > 0);
        }

        /// <summary>
        /// Return users by mail with given mandator id
        /// </summary>
        /// <param name="mandatorID">mandator's ID</param>
        /// <param name="mail">user's mail</param>
        /// <returns></returns>
        public static Result<List<UserBasicDetails>> GetUsersByMail(Guid mandatorID, string mail)
        {
            try
            {
                // Disposing the connection at the end of the using block closes it on both the
                // success and the failure return.
                using (var sqlcon = Database.CreateConnection())
                {
                    sqlcon.Open();
                    // Dapper maps each result column onto the UserBasicDetails property with the
                    // same name, and ToList materialises the rows while the connection is still
                    // open.
                    var users = sqlcon.Query<UserBasicDetails>("sp_GetUserByMail", new { MandatorID = mandatorID, Mail = mail },
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
                    // An empty result is returned as a failed Result rather than as an empty list,
                    // so callers see "No users found." as an error message.
                    if (!users.Any())
                    {
                        return Result.Fail<List<UserBasicDetails>>("No users found.");
                    }
                    return Result.Ok(users);
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and turned into a failed Result. Any other exception
                // reaches the caller.
                log.Error($"DB call in GetUserByMail failed", ex);
                return Result.Fail<List<UserBasicDetails>>("SqlException");
            }
        }

        /// <summary>
        /// Convenience overload for a single target group. A null targetGroupId becomes an empty
        /// list, no org units are passed and includeOnlyOULeafManagers keeps its default of false.
        /// </summary>
        public static DataTable GetUsers( Guid? mandatorId, AppUser user,
            BOUser.SortSpec sortSpec, int cursorPos, int maxRecords, string filterString, int? targetGroupId,
            int? roleID, bool? onlyWithMail, ref int maxRecordsInDatabase, string division)
        {
            List<int> targetGroupIds = new List<int>();

            if (targetGroupId != null)
            {
                targetGroupIds.Add(targetGroupId.Value);
            }

            return GetUsers(mandatorId, user, sortSpec, cursorPos, maxRecords, filterString, targetGroupIds, new List<Guid>(), roleID, onlyWithMail, ref maxRecordsInDatabase, division);
        }

        public static DataTable GetUsers(Guid? mandatorId, AppUser user,
            BOUser.SortSpec sortSpec, int cursorPos, int maxRecords, string filterString,
            List<int> targetGroupIds, List<Guid> orgUnitIds, int? roleID, bool? onlyWithMail, ref int maxRecordsInDatabase, string division,
            bool includeOnlyOULeafManagers = false)
        {
            // Reset first so the ref count is 0 whenever no row is read or the call fails.
            maxRecordsInDatabase = 0;
            if (!string.IsNullOrEmpty(filterString))
            {
                // The filter is upper-cased before DbUtil.SplitSeachPattern splits it into the two
                // patterns sent as @pattern1 and @pattern2.
                filterString = filterString.ToUpper();
            }
            Tuple<string, string> tuple = DbUtil.SplitSeachPattern(filterString, true);
            // user must not be null, because user.UserId is read for @current_user_id while this
            // list is being built. For cursorPos, maxRecords and roleID, the value -1 produces a
            // typed parameter with no value instead of -1. The same happens for a null roleID, for
            // onlyWithMail when it is null or false, for an empty division and, as a null Value,
            // for a null mandatorId. @tgm_user_id carries the user's id only when the user lacks
            // FcnIsAuthorizedForAllTGs.
            List<SqlParameter> aListArgs = new List<SqlParameter>
            {
                new SqlParameter("@current_user_id", user.UserId){ SqlDbType = SqlDbType.Int },
                new SqlParameter("@pattern1", tuple.Item1) ,
                new SqlParameter("@pattern2", tuple.Item2) ,
                new SqlParameter("@sortOrder", (int)sortSpec),
                DbUtil.Param("@targetGroupIds", targetGroupIds),
                DbUtil.Param("@orgUnitIds", orgUnitIds),
                (-1 == cursorPos) ? new SqlParameter("@cursorPos", SqlDbType.Int) : new SqlParameter("@cursorPos", cursorPos),
                (-1 == maxRecords) ? new SqlParameter("@recordsPerPage", SqlDbType.Int) : new SqlParameter("@recordsPerPage", maxRecords),
                (user != null && !user.HasFunction(Function.FcnIsAuthorizedForAllTGs)) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int),
                ((roleID == null || -1 == roleID) ? new SqlParameter("@role_id", SqlDbType.Int) : new SqlParameter("@role_id", roleID)),
                (onlyWithMail != null && (bool)onlyWithMail!) ? new SqlParameter("@onlyWithMail",1) : new SqlParameter("@onlyWithMail", SqlDbType.Int),
                 (!string.IsNullOrEmpty(division)) ? new SqlParameter("@division", division) : new SqlParameter("@division", SqlDbType.NVarChar),
                 (mandatorId == null) ? new SqlParameter("@mandator_id", null) : new SqlParameter("@mandator_id", mandatorId),
                 new SqlParameter("@childManagersOnly",includeOnlyOULeafManagers)
                    };
            DbAccess db = new DbAccess();
            DataSet ds = null;
            try
            {
                int nError = db.GetDataSetRows(out ds, "sp_GetUsers", aListArgs);
                // A non-zero code from GetDataSetRows raises DatabaseException. The catch below
                // also handles that exception, so the caller gets null rather than an exception.
                if (nError != 0)
                {
                    throw new DatabaseException("sp_GetUsers", nError);
                }


                //Speichern der gesamt Anzahl gefundener Rekords
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // The total count comes from the recordsInDatabase column of the first row and
                    // defaults to 0 through CommonHelper.GetInt. Example: a page of 20 rows whose
                    // first row holds 137 sets maxRecordsInDatabase to 137.
                    maxRecordsInDatabase = CommonHelper.GetInt(ds.Tables[0].Rows[0]["recordsInDatabase"], 0);
                }


                DataTable table = ds.Tables[0];
                return table;
            }
            catch (Exception e)
            {
                // Any failure is logged as a warning and reported as a null table with a count of
                // 0, so callers must check for null.
                log.Warn("Caught Exception: ",e);
                maxRecordsInDatabase = 0;
                return null;
            }
            finally
            {
                db.CloseConnection();
                // The DataSet is disposed in the finally block after the table has been picked as
                // the return value.
                ds?.Dispose();
            }
        }

        /// <summary>
        /// Selects the SP: " sp_GetUsersData ".
        /// </summary>
        /// <returns>
        /// Returns the first table of the result, filled with the sorted or filtered rows of the current page.
        /// </returns>
        public static DataTable GetUsersData(Guid mandatorId, AppUser user, BOUser.SortSpec sortSpec, int cursorPos, int maxRecords, string filterString,
            int? targetGroupId, int? roleID, bool? onlyWithMail, ref int maxRecordsInDatabase, string division)
        {
            maxRecordsInDatabase = 0;
            List<SqlParameter> aListArgs = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(filterString))
            {
                filterString = filterString.ToUpper();
            }

            // The upper-cased filter goes through Database.GetSearchFilter. If the result is null
            // or empty, @filterString is sent as a typed VarChar parameter with no value.
            filterString = Database.GetSearchFilter(filterString);

            aListArgs.Add(new SqlParameter("@sortOrder", (int)sortSpec));

            aListArgs.Add((-1 == cursorPos) ? new SqlParameter("@cursorPos", SqlDbType.Int) : new SqlParameter("@cursorPos", cursorPos));
            aListArgs.Add((-1 == maxRecords) ? new SqlParameter("@recordsPerPage", SqlDbType.Int) : new SqlParameter("@recordsPerPage", maxRecords));
            aListArgs.Add((filterString != null && filterString != "") ? new SqlParameter("@filterString", filterString) : new SqlParameter("@filterString", SqlDbType.VarChar));
            // A null targetGroupId and the value -1 are treated alike: both send @targetGroup_id
            // with no value.
            aListArgs.Add(((targetGroupId == null || -1 == targetGroupId) ? new SqlParameter("@targetGroup_id", SqlDbType.Int) : new SqlParameter("@targetGroup_id", targetGroupId)));

            aListArgs.Add(new SqlParameter("@mandator_id", mandatorId));
            // As in GetUsers, @tgm_user_id carries the user's id only for a non-null user without
            // FcnIsAuthorizedForAllTGs. A null user leaves it without a value.
            aListArgs.Add((user != null && !user.HasFunction(Function.FcnIsAuthorizedForAllTGs)) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int));

            aListArgs.Add(((roleID == null || -1 == roleID) ? new SqlParameter("@role_id", SqlDbType.Int) : new SqlParameter("@role_id", roleID)));

            aListArgs.Add((onlyWithMail != null && (bool)onlyWithMail!) ? new SqlParameter("@onlyWithMail", 1) : new SqlParameter("@onlyWithMail", SqlDbType.Int));
            aListArgs.Add((!string.IsNullOrEmpty(division)) ? new SqlParameter("@division", division) : new SqlParameter("@division", SqlDbType.NVarChar));

            DataSet ds = null;

            // DbAccess is disposed by the using block instead of CloseConnection. There is no
            // catch here, so unlike GetUsers, a DatabaseException or any other failure reaches the
            // caller.
            using (DbAccess db = new DbAccess())
            {
                int nError = db.GetDataSetRows(out ds, "sp_GetUsersData", aListArgs);
                if (nError != 0)
                {
                    throw new DatabaseException("sp_GetUsersData", nError);
                }

                //Speichern der gesamt Anzahl gefundener Rekords
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Same convention as GetUsers: the count is read from the first row's
                    // recordsInDatabase column and stays 0 when the page is empty.
                    maxRecordsInDatabase = CommonHelper.GetInt(ds.Tables[0].Rows[0]["recordsInDatabase"], 0);
                }

                var dt = ds.Tables[0];
                return dt;
            }
        }

        /// <summary>
        /// sp_GetCreditPointsDetailsForAdmin
        /// </summary>
        public static DataTable SelectByFilterTargetGroupAndCPs(
           AppUser appUser,
           string globalSearchValue,
           List<int> targetGroupIds,
           List<Guid> ou_ids,
           Guid? qualificationId,
           int qualificationPeriodYear,
           string login,
           string division,
           string office,
           string registerNumber,
           BOQualifications.QualificationStatus qualificationStatus,
           BOUser.SortSpec sortSpec,
           int cursorPos,
           int? maxRecords,
           ref int maxRecordsInDatabase,
           Guid? mandator_id,
           bool includeOnlyOULeafManagers,
           int? filterUserStatus = null)
        {
            // Optional filters are added to the list only when they hold a value, so an absent
            // filter is never sent and the procedure's own default for that parameter applies.
            var tuple = DbUtil.SplitSeachPattern(globalSearchValue, true);
            List<SqlParameter> aListArgs = new List<SqlParameter>
            {
                new SqlParameter("@pattern1", SqlDbType.VarChar) {Value = tuple.Item1},
                new SqlParameter("@pattern2", SqlDbType.VarChar) {Value = tuple.Item2}
            };

            SqlParameter vchTargetGroups = DbUtil.Param("@vchTargetGroups", targetGroupIds);
            aListArgs.Add(vchTargetGroups);

            aListArgs.Add(DbUtil.Param("@organisationunit_ids", ou_ids ?? new List<Guid>()));

            var p = new SqlParameter("@cursorPos", SqlDbType.Int, 8);
            // Positions of 0 or below are sent as 1, so the first page is used by default.
            p.Value = cursorPos > 0 ? cursorPos : 1;
            aListArgs.Add(p);

            // InputOutput parameter, seeded with the caller's current count. The procedure's value
            // is read back from it after the call.
            p = new SqlParameter("@recordsInDatabase", SqlDbType.Int, 8) { Value = maxRecordsInDatabase, Direction = ParameterDirection.InputOutput };
            aListArgs.Add(p);

            // appUser.Mandator must be set, because both credit point thresholds are read from it.
            p = new SqlParameter("@creditPointsLowerYellowStatusSingle", SqlDbType.Int, 4) { Value = appUser.Mandator.CreditPointsLowerYellowStatusSingle };
            aListArgs.Add(p);

            p = new SqlParameter("@creditPointsLowerYellowStatusMulti", SqlDbType.Int, 4) { Value = appUser.Mandator.CreditPointsLowerYellowStatusMulti };
            aListArgs.Add(p);

            // A null maxRecords or -1 leaves @recordsPerPage out entirely, whereas GetUsers sends
            // it with no value.
            if (maxRecords != null && maxRecords != -1)
            {
                p = new SqlParameter("@recordsPerPage", SqlDbType.Int, 4) { Value = maxRecords };
                aListArgs.Add(p);
            }

            SqlParameter sqlparUser = new SqlParameter("@current_user_id", SqlDbType.Int) { Value = appUser.UserId };
            aListArgs.Add(sqlparUser);

            // Guid.Empty is treated like null, and @mandator_id is omitted in both cases.
            if (mandator_id != null && !mandator_id.Equals(Guid.Empty))
            {
                p = new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier, 50) { Value = mandator_id };
                aListArgs.Add(p);
            }

            if (!string.IsNullOrEmpty(login))
            {
                // The text filters login, division, office and register number are wrapped in %
                // wildcards. Example: a login of "mi" is sent as "%mi%".
                p = new SqlParameter("@login", SqlDbType.NVarChar) { Value = "%" + login + "%" };
                aListArgs.Add(p);
            }

            if (!string.IsNullOrEmpty(division))
            {
                p = new SqlParameter("@division", SqlDbType.NVarChar) { Value = "%" + division + "%" };
                aListArgs.Add(p);
            }

            if (!string.IsNullOrEmpty(office))
            {
                p = new SqlParameter("@office", SqlDbType.NVarChar) { Value = "%" + office + "%" };
                aListArgs.Add(p);
            }
            if (!string.IsNullOrEmpty(registerNumber))
            {
                p = new SqlParameter("@registerNumber", SqlDbType.NVarChar) { Value = "%" + registerNumber + "%" };
                aListArgs.Add(p);
            }

            // QualificationStatus.All means no status filter, and any other status is sent as its
            // enum value.
            if (qualificationStatus != BOQualifications.QualificationStatus.All)
            {
                p = new SqlParameter("@qualificationStatus", SqlDbType.Int, 8) { Value = qualificationStatus };
                aListArgs.Add(p);
            }


            if (qualificationId != null && !qualificationId.Equals(Guid.Empty))
            {
                p = new SqlParameter("@qualification_id", SqlDbType.UniqueIdentifier, 50) { Value = qualificationId };
                aListArgs.Add(p);
            }

            if (qualificationPeriodYear > 0)
            {
                p = new SqlParameter("@qualificationPeriodYear", SqlDbType.Int, 8) { Value = qualificationPeriodYear };
                aListArgs.Add(p);
            }

            // SortSpec.Undef leaves @sortOrder out.
            if (SortSpec.Undef != sortSpec)
            {
                p = new SqlParameter("@sortOrder", SqlDbType.Int, 4) { Value = sortSpec };
                aListArgs.Add(p);
            }

            if (filterUserStatus != null)
            {
                p = new SqlParameter("@filterUserStatus", SqlDbType.Int) { Value = filterUserStatus.Value };
                aListArgs.Add(p);
            }

            p = new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers);
            aListArgs.Add(p);

            DbAccess db = new DbAccess();
            try
            {
                // The error code returned by GetDataSetRows is not read in this method.
                db.GetDataSetRows(out DataSet ds, "sp_GetCreditPointsDetailsForAdmin", aListArgs);

                // The output count is found again by name, because p was reassigned to later
                // parameters. int.Parse throws FormatException if the procedure leaves the output
                // as DBNull.
                maxRecordsInDatabase = int.Parse(aListArgs.Where(item => item.ParameterName.Equals("@recordsInDatabase")).Select(item => item.Value.ToString()).First());

                DataTable table = ds.Tables[0];
                return table;
            }
            finally
            {
                // Closes the connection even when the query or the parsing of the count throws. No
                // exception is caught, so all failures reach the caller.
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Follows the same steps as SelectByFilterTargetGroupAndCPs, but against
        /// sp_GetCreditPointsDetailsIDDbase. It also sends the requesting user's id, mandator id
        /// and whether they hold FcnIsAuthorizedForEvalOfOrgUnits.
        /// </summary>
        public static DataTable SelectByFilterTargetGroupAndIDDbase(
           AppUser appUser,
           string globalSearchValue,
           List<int> targetGroupIds,
           List<Guid> ou_ids,
           Guid? qualificationId,
           string login,
           int cursorPos,
           int? maxRecords,
           ref int maxRecordsInDatabase,
           bool? hasIddInitialQualification,
           bool includeOnlyOULeafManagers)
        {
            var tuple = DbUtil.SplitSeachPattern(globalSearchValue, true);
            // InputOutput parameter that carries the caller's count in and the procedure's count
            // out.
            var p = new SqlParameter("@recordsInDatabase", SqlDbType.Int, 8) 
            { 
                Value = maxRecordsInDatabase, Direction = ParameterDirection.InputOutput 
            };
            List<SqlParameter> aListArgs = new List<SqlParameter>
            {
                new SqlParameter("@pattern1", SqlDbType.VarChar)
                {
                    Value = tuple.Item1
                },
                new SqlParameter("@pattern2", SqlDbType.VarChar)
                {
                    Value = tuple.Item2
                },
                DbUtil.Param("@vchTargetGroups", targetGroupIds),
                DbUtil.Param("@organisationunit_ids", ou_ids ?? new List<Guid>()),
                new SqlParameter("@cursorPos", SqlDbType.Int, 8)
                { 
                    Value = cursorPos > 0 ? cursorPos : 1
                },
                new SqlParameter("@creditPointsLowerYellowStatusSingle", SqlDbType.Int, 4) 
                { 
                    Value = appUser.Mandator.CreditPointsLowerYellowStatusSingle 
                },
                new SqlParameter("@creditPointsLowerYellowStatusMulti", SqlDbType.Int, 4) 
                { 
                    Value = appUser.Mandator.CreditPointsLowerYellowStatusMulti 
                },
                new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers), 
                new SqlParameter("@requestingUserId", appUser.UserId), 
                new SqlParameter("@requestingUserCanSeeAllOus", appUser.HasFunction(Function.FcnIsAuthorizedForEvalOfOrgUnits)), 
                new SqlParameter("@requestingUserMandatorId", SqlDbType.UniqueIdentifier)
                { 
                    Value = appUser.Mandator.Id
                },
                p
            };
            // A null maxRecords or -1 omits @recordsPerPage.
            if (maxRecords != null && maxRecords != -1)
            {
                aListArgs.Add(new SqlParameter("@recordsPerPage", SqlDbType.Int, 4)
                {
                    Value = maxRecords
                });
            }

            // The login filter is wrapped in % wildcards, for example "mi" becomes "%mi%".
            if (!string.IsNullOrEmpty(login))
            {
                aListArgs.Add(new SqlParameter("@login", SqlDbType.NVarChar)
                {
                    Value = "%" + login + "%"
                });
            }

            // A null qualificationId and Guid.Empty are both treated as no qualification filter.
            if (qualificationId != null && !qualificationId.Equals(Guid.Empty))
            {
                aListArgs.Add(new SqlParameter("@qualification_id", SqlDbType.UniqueIdentifier, 50)
                {
                    Value = qualificationId
                });
            }

            // Sent as a Bit only when the caller chose true or false. Null leaves the parameter
            // out.
            if (hasIddInitialQualification is not null)
            {
                aListArgs.Add(new SqlParameter("@hasIddInitialQualification", SqlDbType.Bit)
                {
                    Value = hasIddInitialQualification.Value
                });
            }

            DbAccess db = new DbAccess();
            try
            {
                db.GetDataSetRows(out DataSet ds, "sp_GetCreditPointsDetailsIDDbase", aListArgs);

                // Read back by name from the list after the call. It throws if the output value is
                // DBNull.
                maxRecordsInDatabase = int.Parse(
                    aListArgs.Where(item => item.ParameterName.Equals("@recordsInDatabase")).Select(item => item.Value.ToString()).First());

                DataTable table = ds.Tables[0];
                return table;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Selects the SP: sp_GetOnlineUsers.
        /// </summary>
        /// <returns>
        /// Returns the DataSet of the stored procedure.
        /// </returns>
        public static DataSet SelectOnlineUsers(Guid? eduOffer_id, bool onlyOnline, string searchPattern, Guid mandator_id)
        {
            // Every parameter is always sent. searchPattern is passed through as given, with no
            // splitting or wildcards.
            List<SqlParameter> aListArgs = new List<SqlParameter>();
            aListArgs.Add(new SqlParameter("@mandator_id", mandator_id));
            aListArgs.Add(new SqlParameter("@searchPattern", searchPattern));
            // The bool is sent as 1 or 0.
            aListArgs.Add(new SqlParameter("@onlyOnline", onlyOnline ? 1 : 0));
            // A null eduOffer_id becomes a typed UniqueIdentifier parameter with no value.
            aListArgs.Add(eduOffer_id != null ? new SqlParameter("@eduOffer_id", eduOffer_id) : new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier));

            DbAccess db = new DbAccess();
            try
            {
                // The whole DataSet is returned. The finally block closes the connection after the
                // DataSet has been produced.
                return db.GetDataSetRows("sp_GetOnlineUsers", aListArgs);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Paged list of online users for the requesting user's mandator, run through
        /// sp_GetOnlineUsers2. The total count is returned through nMaxRecordsInDatabase.
        /// </summary>
        public static DataTable SelectOnlineUsers(
                    AppUser requestingUser,
                    string globalFilter,
                    string loginFilter,
                    string divisionFilter,
                    int? role_id,
                    SortSpec nSortSpec,
                    int nCursorPos,
                    int? nMaxRecords,
                    ref int nMaxRecordsInDatabase)
        {
            Tuple<string, string> tuple = DbUtil.SplitSeachPattern(globalFilter, true);
            // Built from an int value, so the parameter is typed from that value. It is kept in p
            // so the output can be read straight from it after the call.
            var p = new SqlParameter("@recordsInDatabase", nMaxRecordsInDatabase);
            p.Direction = ParameterDirection.InputOutput;
            List<SqlParameter> aListArgs = new List<SqlParameter>()
            {
                new SqlParameter("@mandator_id", requestingUser.Mandator.Id),
                new SqlParameter("@pattern1", tuple.Item1) ,
                new SqlParameter("@pattern2", tuple.Item2) ,
                (nCursorPos > 0) ? new SqlParameter("@cursorPos", nCursorPos) : new SqlParameter("@cursorPos", 1),
                (nMaxRecords == null || -1 == nMaxRecords) ? new SqlParameter("@recordsPerPage", SqlDbType.Int) : new SqlParameter("@recordsPerPage", nMaxRecords),

                (SortSpec.Undef != nSortSpec) ? new SqlParameter("@sortOrder", (int)nSortSpec) : new SqlParameter("@sortOrder", SqlDbType.Int),
                new SqlParameter("@requestingUserId", requestingUser.UserId),
                new SqlParameter("@requestingUserCanSeeAllOus", true),
                p,
            };
            if (!string.IsNullOrEmpty(loginFilter))
            {
                // loginFilter and divisionFilter are sent as given, without % wildcards, and only
                // when they are non-empty.
                aListArgs.Add(new SqlParameter("@loginFilter", loginFilter));
            }

            if (!string.IsNullOrEmpty(divisionFilter))
            {
                aListArgs.Add(new SqlParameter("@divisionFilter", divisionFilter));
            }

            // role_id is added only when it is non-null. There is no special case for -1 here.
            if (role_id != null)
            {
                aListArgs.Add(new SqlParameter("@role_id", role_id.Value));
            }

            DbAccess db = new DbAccess();

            try
            {
                db.GetDataSetRows(out DataSet ds, "sp_GetOnlineUsers2", aListArgs);
                // p.Value holds the procedure's output after the call. int.Parse throws if that
                // output is DBNull. There is no catch, so any exception reaches the caller after
                // the finally block closes the connection.
                nMaxRecordsInDatabase = int.Parse(p.Value.ToString());
                return ds.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }
    }
}
