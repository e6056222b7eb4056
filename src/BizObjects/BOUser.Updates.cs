/*
 * Static data-access helpers for users. They build SqlParameter lists and call stored procedures
 * to search and page users, feed autocomplete lists, find a user's managers and basic details, and
 * update account expiry, reminders, language, virtual classroom ids, target groups, role and
 * profile fields. Most methods follow one path: build the list, add a parameter that has only a
 * SQL type when an optional input is absent, run the procedure through a new DbAccess, and close
 * it in finally or using. Both paged searches read @recordsInDatabase back into their ref argument
 * after the call. Target-group writes then clear stored search results, and the virtual classroom
 * write clears the AppUser caches.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Dapper;

namespace Veldabex.BizObjects
{
    public partial class BOUser : IApiUserData
    {
        /// <summary>
        /// Shared logger. In this part of the class only the basic-details lookup and the expiry
        /// update write to it, and both log exceptions they swallow.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOUser));

        /// <summary>
        /// Datentabelle mit allen eigenen HR Leuten
        /// </summary>
        public static DataTable SelectUsersByFilter(
	        AppUser user, string globalSearch, string login,
	        List<int> targetGroup_ids, List<Guid> ou_ids,
            bool includeOnlyOULeafManagers,
            int? position_id, int? role_id, 
            Guid? mandator_id, bool? getBlockedOnly,
	        string sDivision, string sOffice,
            DateTime? accountExpiredAfter,
            SortSpec nSortSpec, int nCursorPos, int? nMaxRecords, ref int nMaxRecordsInDatabase,
            bool checkIfRequestingUserIsManager = false, bool requestingUserCanSeeAllOus = false, string ouFilter = null)
        {
            // The user is needed further down for its UserId and its function check, so a null
            // user is rejected before any parameter is built.
            if (user == null) { throw new ArgumentNullException("user"); }
            // The free-text search is split into two patterns, which go to @pattern1 and @pattern2
            // below.
            Tuple<string, string> searchParam = DbUtil.SplitSeachPattern(globalSearch, true);

            // The caller's current count goes in and the procedure's total row count comes back
            // through this parameter. The reference is kept so its Value can be read after the
            // call.
            var outputSpecialParam = new SqlParameter("@recordsInDatabase", nMaxRecordsInDatabase);
            outputSpecialParam.Direction = ParameterDirection.InputOutput;

            List<SqlParameter> inputParams = new List<SqlParameter> {
                new SqlParameter("@pattern1", searchParam.Item1 ),
                new SqlParameter("@pattern2", searchParam.Item2),
                outputSpecialParam
            };

            // Optional filters follow one scheme: a value is sent when present, and otherwise the
            // parameter carries only its SQL type and no value.
            inputParams.Add(!string.IsNullOrEmpty(login) ? new SqlParameter("@login", login) : new SqlParameter("@login", SqlDbType.NVarChar));
            // A null OU list becomes an empty list, so the parameter is always built from a list.
            inputParams.Add(DbUtil.Param("@organisationunit_ids", ou_ids ?? new List<Guid>()));
            // An empty list, a null list or any list containing -1 is sent as an empty list. For
            // example, [3, -1, 7] sends no target-group ids at all.
            inputParams.Add(DbUtil.Param("@targetGroup_ids",
                targetGroup_ids != null && targetGroup_ids.Count > 0 && !targetGroup_ids.Contains(-1) ? targetGroup_ids : new List<int>()));
            inputParams.Add(position_id.HasValue ? new SqlParameter("@position_id", position_id.Value) : new SqlParameter("@position_id", SqlDbType.Int));
            inputParams.Add(accountExpiredAfter.HasValue ? new SqlParameter("@accountExpiresAfter", accountExpiredAfter.Value) : new SqlParameter("@accountExpiresAfter", SqlDbType.DateTime));
            // Positions of zero or below are sent as 1, so the first page is the floor.
            inputParams.Add(nCursorPos > 0 ? new SqlParameter("@cursorPos", nCursorPos) : new SqlParameter("@cursorPos", 1));
            // A missing page size or -1 leaves @recordsPerPage without a value. For example,
            // nMaxRecords = 25 sends 25, and -1 sends none.
            inputParams.Add(nMaxRecords.HasValue && nMaxRecords != -1 ? new SqlParameter("@recordsPerPage", nMaxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int));
            inputParams.Add(SortSpec.Undef != nSortSpec ? new SqlParameter("@sortOrder", (int)nSortSpec) : new SqlParameter("@sortOrder", SqlDbType.Int));
            inputParams.Add(role_id.HasValue ? new SqlParameter("@intUserRole", Convert.ToInt32(role_id.Value)) : new SqlParameter("@intUserRole", SqlDbType.Int));
            // Guid.Empty is treated like a missing mandator.
            inputParams.Add(mandator_id.HasValue && !mandator_id.Equals(Guid.Empty) ? new SqlParameter("@mandator_id", mandator_id) : new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier));
            // Only users without FcnIsAuthorizedForAllTGs send their own id as @tgm_user_id. Users
            // with that function send it without a value.
            inputParams.Add(!user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int));
            // The tri-state flag maps true to 1 and false to 0. Null sends no value.
            inputParams.Add(getBlockedOnly.HasValue ? new SqlParameter("@filterByBlockedState", getBlockedOnly.Value ? 1 : 0) : new SqlParameter("@filterByBlockedState", SqlDbType.Int));
            // Division and office are wrapped by DbUtil.WildcardSearch before being sent. Empty
            // strings count as missing.
            inputParams.Add(!string.IsNullOrEmpty(sDivision) ? new SqlParameter("@division", DbUtil.WildcardSearch(sDivision, true, true, true)) : new SqlParameter("@division", SqlDbType.NVarChar));
            inputParams.Add(!string.IsNullOrEmpty(sOffice) ? new SqlParameter("@office", DbUtil.WildcardSearch(sOffice, true, true, true)) : new SqlParameter("@office", SqlDbType.NVarChar));

            inputParams.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            inputParams.Add(new SqlParameter("@checkIfRequestingUserIsManager", SqlDbType.Bit) { Value = checkIfRequestingUserIsManager });
            inputParams.Add(new SqlParameter("@requestingUserCanSeeAllOus", SqlDbType.Bit) { Value = requestingUserCanSeeAllOus });
            // The requester's id is always sent, unlike @tgm_user_id, which depends on the
            // function check above.
            inputParams.Add(new SqlParameter("@requestingUserId", SqlDbType.Int) { Value = user.UserId });

            // U+E000 is the first Unicode private-use code point. It is passed as the separator
            // the procedure uses between multiple items in one value.
            inputParams.Add(new SqlParameter("@multiItemSeparator", SqlDbType.NVarChar) { Value = '\uE000'.ToString() });
            inputParams.Add(!string.IsNullOrEmpty(ouFilter) ? new SqlParameter("@ouFilter", ouFilter) : new SqlParameter("@ouFilter", SqlDbType.NVarChar));
            using (var db = new DbAccess())
            {
                DataSet ds;
                db.GetDataSetRows(out ds, "sp_GetUsersByFilter", inputParams);
                // The output value is only available after GetDataSetRows has run, so the total is
                // copied into the ref argument at this point. It is parsed from its string form.
                nMaxRecordsInDatabase = Int32.Parse(outputSpecialParam.Value.ToString());
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Datentabelle mit allen eigenen User
        /// </summary>
        public static DataTable SelectByFilter(AppUser user, string sSearchPattern, string sSearchPatternFilter, string sTargetGroupIDs, string sRolleID, SortSpec nSortSpec, int nCursorPos, int? nMaxRecords, ref int nMaxRecordsInDatabase, Guid? mandator_id, bool? getBlockedOnly, string sDivision)
        {
	        // An empty or null search pattern leaves both patterns as empty strings.
	        string sPattern1 = "";
	        string sPattern2 = "";

	        if (!string.IsNullOrEmpty(sSearchPattern))
	        {
		        // The first word becomes pattern1 and all later words are joined into pattern2,
		        // each wrapped in %. For example, "anna maria schmidt" gives "%anna%" and
		        // "%maria%%schmidt%".
		        string[] strArr = sSearchPattern.Split(' ');
		        if (strArr.Length > 0)
		        {
			        sPattern1 = strArr[0];

			        sPattern1 = String.Format("%{0}%", sPattern1);
		        }
		        if (strArr.Length > 1)
		        {
			        for (int i = 1; i < strArr.Length; i++)
			        {
				        sPattern2 += String.Format("%{0}%", strArr[i].ToString());
			        }
		        }
	        }

	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        inputParams.Add(new SqlParameter("@pattern1", sPattern1));
	        inputParams.Add(new SqlParameter("@pattern2", sPattern2));
	        // The filter string is sent as given, including null.
	        inputParams.Add(new SqlParameter("@patternfilter", sSearchPatternFilter));
	        // The target groups travel as one string, and "-1" or null sends no value.
	        inputParams.Add(sTargetGroupIDs != null && !sTargetGroupIDs.Equals("-1") ? new SqlParameter("@vchTargetGroups", sTargetGroupIDs) : new SqlParameter("@vchTargetGroups", SqlDbType.VarChar));
	        // Positions of zero or below are sent as 1, the same as in SelectUsersByFilter.
	        inputParams.Add(nCursorPos > 0 ? new SqlParameter("@cursorPos", nCursorPos) : new SqlParameter("@cursorPos", 1));
	        inputParams.Add(!nMaxRecords.HasValue || nMaxRecords.Equals(-1) ? new SqlParameter("@recordsPerPage", SqlDbType.Int) : new SqlParameter("@recordsPerPage", nMaxRecords));
	        inputParams.Add(SortSpec.Undef != nSortSpec ? new SqlParameter("@sortOrder", (int)nSortSpec) : new SqlParameter("@sortOrder", SqlDbType.Int));
	        // The role id arrives as a string and is converted to an int. A non-numeric value
	        // makes Convert.ToInt32 throw before the database is called.
	        inputParams.Add(!string.IsNullOrEmpty(sRolleID) ? new SqlParameter("@intUserRole", Convert.ToInt32(sRolleID)) : new SqlParameter("@intUserRole", SqlDbType.Int));
	        // This is an input-output parameter. Its returned total is written to
	        // nMaxRecordsInDatabase after the procedure runs.
	        SqlParameter param = new SqlParameter("@recordsInDatabase",nMaxRecordsInDatabase);
	        param.Direction = ParameterDirection.InputOutput;
	        inputParams.Add(param);
	        inputParams.Add(mandator_id.HasValue && !mandator_id.Equals(Guid.Empty) ? new SqlParameter("@mandator_id", mandator_id) : new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier));
	        // Unlike SelectUsersByFilter, a null user is allowed here. It sends @tgm_user_id
	        // without a value, the same as a user authorized for all target groups.
	        inputParams.Add(user != null && !user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ? new SqlParameter("@tgm_user_id", user.UserId) : new SqlParameter("@tgm_user_id", SqlDbType.Int));
	        inputParams.Add(getBlockedOnly.HasValue ? new SqlParameter("@filterByBlockedState", getBlockedOnly.Value ? 1 : 0) : new SqlParameter("@filterByBlockedState", SqlDbType.Int));
	        // Division is passed raw here, with no wildcard wrapping. An empty string is still
	        // sent as a value.
	        inputParams.Add(sDivision != null ? new SqlParameter("@division", sDivision) : new SqlParameter("@division", SqlDbType.NVarChar));
	        DbAccess db = new DbAccess();

            try
            {
	            DataSet ds = null;
	            db.GetDataSetRows(out ds, "sp_GetUserDetailsByFilter", inputParams);
	            nMaxRecordsInDatabase = Int32.Parse(param.Value.ToString());
	            return ds.Tables[0];
            }
            finally
            {
                // The connection is closed in finally, so it is released even when the procedure
                // or the parse throws.
                db.CloseConnection();
            }
        }

        /// <summary>
        /// The mandator, filter and position are sent only when supplied, so any missing one leaves
        /// that parameter out of the call entirely.
        /// </summary>
        public static DataTable GetUsersForAutocomplete(Guid? mandator_id, string filter, int? maxCount, OrganisationUnitPosition? position = null, bool requiresBusinessEmail = false)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (mandator_id != null)
                parameters.Add(new SqlParameter("@mandator_id", mandator_id));

            if(!string.IsNullOrEmpty(filter))
                parameters.Add(new SqlParameter("@filter", filter));

            if(!string.IsNullOrEmpty(filter))
                parameters.Add(new SqlParameter("@maxCount", maxCount));

            if (position != null)
                parameters.Add(new SqlParameter("@organisationUnitPosition", SqlDbType.Int) { Value = (int)position.Value });

            // The business-email flag is always sent as a bit of 1 or 0.
            parameters.Add(new SqlParameter("@doesRequireBusinessEmail", SqlDbType.Bit) { Value = requiresBusinessEmail ? 1 : 0 });
            DbAccess db = new DbAccess();
            try
            {
                return db.GetDataSetRows("sp_GetUsersForAutocomplete", parameters).Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }
        public static DataTable GetAllUsersForAutocomplete(Guid? mandator_id, int? maxCount, OrganisationUnitPosition? position = null, bool requiresBusinessEmail = false)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (mandator_id != null)
                parameters.Add(new SqlParameter("@mandator_id", mandator_id));
 
            if(maxCount != null)
                parameters.Add(new SqlParameter("@maxCount", maxCount));

            if (position != null)
                parameters.Add(new SqlParameter("@organisationUnitPosition", SqlDbType.Int) { Value = (int)position.Value });

            parameters.Add(new SqlParameter("@doesRequireBusinessEmail", SqlDbType.Bit) { Value = requiresBusinessEmail ? 1 : 0 });
            DbAccess db = new DbAccess();
            try
            {
                return db.GetDataSetRows("sp_GetUsersForAutocomplete", parameters).Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }


        /// <summary>
        /// Returns the managers for a user. The optional flag is sent as 1 or 0 and omitted when
        /// null.
        /// </summary>
        public static DataTable GetUsersOUManagers(int user_id, bool? managersOfHigherOu)
        {
	        List<SqlParameter> parameters = new List<SqlParameter>();
	        parameters.Add(new SqlParameter("@user_id", user_id));
	        if (managersOfHigherOu.HasValue)
	        {
		        parameters.Add(new SqlParameter("@managersOfHigherOu", managersOfHigherOu.Value ? 1 : 0));
	        }
	        DbAccess db = new DbAccess();
	        try
	        {
		        var result = db.GetDataSetRows("sp_GetUsersOUManagers", parameters);
		        // A null result or a result with no tables gives an empty DataTable, so callers
		        // always receive a table.
		        if (result != null && result.Tables.Count > 0)
		        {
			        return result.Tables[0];
		        }
		        else
		        {
			        return new DataTable();
		        }
	        }
	        finally
	        {
		        db.CloseConnection();
	        }
		}

        /// <summary>
        /// Runs through Dapper on its own connection instead of DbAccess, and reports success or
        /// failure as a Result rather than throwing.
        /// </summary>
        public static Result<List<UserBasicDetails>> GetUsersBasicDetailsByMandatorAndLogon(Guid mandatorId, IEnumerable<string> userLogons)
        {
	        try
	        {
		        using (var connection = Database.CreateConnection())
		        {
					connection.Open();
                    // The logons are turned into a one-column DataTable named "value" and passed
                    // as the table-valued type dbo.typeStringList. Rows are mapped onto
                    // UserBasicDetails.
                    return Result.Ok(connection.Query<UserBasicDetails>(
                            "sp_GetUsersBasicDetailsByMandatorAndLogon",
                            new { mandatorId, userLogons = userLogons.ConvertToDataTable<string>("value").AsTableValuedParameter("dbo.typeStringList") },
                            commandTimeout: Database.CommandTimeout,
                            commandType: CommandType.StoredProcedure)
                        .ToList());
                }
	        }
	        catch (SqlException ex)
	        {
		        log.Error("DB call failed", ex);
		        return Result.Fail<List<UserBasicDetails>>("SqlException");
	        }
	        catch (Exception ex)
	        {
				log.Error("DB call failed", ex );
				return Result.Fail<List<UserBasicDetails>>("Exception");
	        }
        }

        /// <summary>
        /// Setting/unsetting the user account expiry date
        /// </summary>
        public static bool SetUserAccountExpiry(int userId, DateTime? accountExpiresOn)
        {
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        inputParams.Add(new SqlParameter("@user_id", userId));
	        // A null date leaves @accountExpiresOn out of the call, which is how the expiry is
	        // removed.
	        if (accountExpiresOn.HasValue)
	        {
				inputParams.Add(new SqlParameter("@accountExpiresOn", accountExpiresOn));
            }
	        
            DbAccess db = new DbAccess();

            try
            {
				var noOfRowsChanged = db.Execute("sp_SetUserAccountExpiry", inputParams);
				return noOfRowsChanged == 0;
            }
            catch(Exception ex)
            {
                log.Error("executing 'sp_SetUserAccountExpiry' failed", ex);
                return false;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        public static bool SetReminderSettings(AppUser user, bool remindAppointment, int remindAppointmentBefore, bool remindForumASAP, bool remindForumDaily, bool remindNews, bool remindDataExchangeASAP, bool remindDataExchangeDaily)
        {
	        // A null user is answered with false before any database work.
	        if (user == null)
	        {
		        return false;
	        }
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        // für die aktuelle User-Konfiguration (Berechtigungen)
	        inputParams.Add(new SqlParameter("@intUserCn", user.UserId));

			// Each flag is sent as a Bit of size 1. The param variable is reused for each new
			// parameter after it has been added.
			SqlParameter param = new SqlParameter("@remindAppointment", SqlDbType.Bit, 1);
	        param.Value = remindAppointment;
	        inputParams.Add(param);
	        inputParams.Add(new SqlParameter("@remindAppointmentBefore", remindAppointmentBefore));
	        param = new SqlParameter("@remindForumASAP", SqlDbType.Bit, 1);
	        param.Value = remindForumASAP;
	        inputParams.Add(param);
	        param = new SqlParameter("@remindForumDaily", SqlDbType.Bit, 1);
	        param.Value = remindForumDaily;
	        inputParams.Add(param);
	        param = new SqlParameter("@remindNews", SqlDbType.Bit, 1);
	        param.Value = remindNews;
	        inputParams.Add(param);
	        param = new SqlParameter("@remindDataExchangeASAP", SqlDbType.Bit, 1);
	        param.Value = remindDataExchangeASAP;
	        inputParams.Add(param);
	        param = new SqlParameter("@remindDataExchangeDaily", SqlDbType.Bit, 1);
	        param.Value = remindDataExchangeDaily;
	        inputParams.Add(param);

	        using (var dbAccess = new DbAccess())
	        {
                // The in-memory AppUser fields are updated only after the procedure returns and
                // only in the branch below, so the object is not changed when the call does not
                // reach that branch.
                var noOfRowsAffected = dbAccess.Execute("sp_SetUserReminders", inputParams);
                if (noOfRowsAffected == 0)
                {
                    user.RemindAppointment = remindAppointment;
                    user.RemindAppointmentBefore = remindAppointmentBefore;
                    user.RemindDataExchangeAsap = remindDataExchangeASAP;
                    user.RemindDataExchangeDaily = remindDataExchangeDaily;
                    user.RemindForumAsap = remindForumASAP;
                    user.RemindForumDaily = remindForumDaily;
                    user.RemindNews = remindNews;
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// User Sprache aktualisieren
		/// </summary>
		public static void SetLanguage(int userId, int language_id)
		{
			// Non-positive ids are ignored without any database call.
			if (userId <= 0) return;
			List<SqlParameter> inputParams = new List<SqlParameter>();
			// für die aktuelle User-Konfiguration (Berechtigungen)
			inputParams.Add(new SqlParameter("@intUserCn", userId));
			inputParams.Add(new SqlParameter("@Language_ID", language_id));

	        DbAccess db = new DbAccess();
	        try
	        {
		        db.Execute("sp_ChangeUserLanguage", inputParams);
	        }
	        finally
	        {
		        db.CloseConnection();
	        }
		}


		public static void SetVirtualClassroomID(int user_id, string id, VirtualClassRoom.Providers virtualClassRoomProvider)
		{
			// Non-positive ids are ignored without any database call.
			if (user_id <= 0) return;
			List<SqlParameter> inputParams = new List<SqlParameter>();
			inputParams.Add(new SqlParameter("@user_id", user_id));
			// For vitero the id is converted to an int and sent as @vitero_id. For every other
			// provider the string is sent unchanged as @netucate_id.
			if ( virtualClassRoomProvider == VirtualClassRoom.Providers.vitero)
			{
				inputParams.Add(new SqlParameter("@vitero_id", Convert.ToInt32(id)));
			}
			else
			{
				inputParams.Add(new SqlParameter("@netucate_id", id));
			}

			using (DbAccess db = new DbAccess())
			{
				db.Execute("sp_SetVirtualClassroomID", inputParams);
			}
			// The AppUser caches are cleared after the write so cached user data is loaded again.
			// This line is not reached if Execute throws.
			AppUser.ClearCaches();
		}

        /// <summary>
        /// Adds and removes target groups for one user in a single procedure call. Both id lists
        /// are passed through DbUtil.Param.
        /// </summary>
        public static void ReassignZielgruppen(int userId, List<int> targetGroupsToAssignIDs, List<int> targetGroupsToResignIDs, TgAssignmentType addingType, int? addingExecutedBy)
        {
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        SqlParameter intUser = new SqlParameter("@intUser", SqlDbType.Int, 4);
			intUser.Value = userId;
			inputParams.Add(intUser);

	        SqlParameter assignTgs = DbUtil.Param("@vchTargetGroupsToAssign", targetGroupsToAssignIDs);
	        inputParams.Add(assignTgs);
	        SqlParameter resignTgs = DbUtil.Param("@vchTargetGroupsToResign", targetGroupsToResignIDs);
	        inputParams.Add(resignTgs);

	        SqlParameter paraType = new SqlParameter("@addingType", SqlDbType.Int,4);
			paraType.Value = (int)addingType;
			inputParams.Add(paraType);
	        SqlParameter paraExecute = new SqlParameter("@addingExecutedBy", SqlDbType.Int,4);
	        paraExecute.Value = addingExecutedBy;
	        inputParams.Add(paraExecute);
			DbAccess db = new DbAccess();
	        try
	        {
		        DataSet ds = null;
		        db.GetDataSetRows(out ds, "sp_ApplyTargetGroupsToUser", inputParams);
	        }
	        finally
	        {
                db.CloseConnection();
                // Stored search results are deleted in finally, so this happens even when the
                // procedure fails.
                BOSearch.DeleteSearchResultsPhysical();
			}
        }

        /// <summary>
        /// Benutzer Zielgruppen zuweisen
        /// </summary>
        public static void AssignZielgruppe(int userId, string sZielgruppeID, TgAssignmentType addingType = TgAssignmentType.Unknown, int? addingExecutedBy = null)
        {
	        // An empty or null id means no target group. Any other string is converted to an int,
	        // and the int? overload does the work.
	        int? intZielgruppeID = string.IsNullOrEmpty(sZielgruppeID) ? (int?) null : Convert.ToInt32(sZielgruppeID);
	        AssignZielgruppe(userId, intZielgruppeID, addingType, addingExecutedBy);
        }

        public static void AssignZielgruppe(int[] ids, string sZielgruppeID, TgAssignmentType addingType, int? addingExecutedBy)
        {
	        // Each id gets its own call, with its own connection and search-result clearing. An
	        // exception stops the loop, and the earlier assignments remain.
	        foreach (int id in ids)
	        {
		        AssignZielgruppe(id, sZielgruppeID, addingType, addingExecutedBy);
	        }
        }


        public static void AssignZielgruppe(int userId, int? targetGroupId, TgAssignmentType addingType, int? addingExecutedBy)
        {
            List<SqlParameter> inputParams = new List<SqlParameter>
            {
                new SqlParameter("@intUserId", userId),
                targetGroupId.HasValue ? new SqlParameter("@intTargetGroup", targetGroupId.Value) : new SqlParameter("@intTargetGroup", SqlDbType.Int),
                new SqlParameter("@addingType", addingType),
                addingExecutedBy.HasValue ? new SqlParameter("@addingExecutedBy", addingExecutedBy.Value) : new SqlParameter("@addingExecutedBy", SqlDbType.Int)
            };
            DbAccess db = new DbAccess();
	        try
	        {
		        db.Execute("sp_ApplyUserToTargetGroup", inputParams);
	        }
	        finally
	        {
		        db.CloseConnection();
		        // Search results are cleared in finally, the same as for every target-group write
		        // here.
		        BOSearch.DeleteSearchResultsPhysical();
	        }
        }

        /// <summary>
        /// Benutzer Zielgruppen entfernen
        /// </summary>
        public static void ResignZielgruppe(int userId, string sZielgruppeID, TgAssignmentType removingType = TgAssignmentType.Unknown, int? removingExecutedBy = null)
        {
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        inputParams.Add(new SqlParameter("@intUserId", userId));
	        // A null or empty id sends @intTargetGroup without a value. Any other string is
	        // converted to an int.
	        inputParams.Add(sZielgruppeID != null && sZielgruppeID.Length > 0 ? new SqlParameter("@intTargetGroup", Convert.ToInt32(sZielgruppeID)) : new SqlParameter("@intTargetGroup", SqlDbType.Int));
	        inputParams.Add(new SqlParameter("@keepDefault", 1)); // Don't remove Default Application 
	        inputParams.Add(new SqlParameter("@removingType", removingType));
	        inputParams.Add(removingExecutedBy.HasValue ? new SqlParameter("@removingExecutedBy", removingExecutedBy.Value) : new SqlParameter("@removingExecutedBy", SqlDbType.Int));
	        DbAccess db = new DbAccess();
            try
            {
	            DataSet ds = null;
	            db.GetDataSetRows(out ds, "sp_RemoveUserFromTargetGroup", inputParams);
            }
            finally
            {
                db.CloseConnection();
                // Search results are cleared in finally, so this happens whether or not the
                // removal succeeded.
                BOSearch.DeleteSearchResultsPhysical();
            }
        }

        /// <summary>
        /// Benutzern aus Zielgruppen entfernen
        /// </summary>
        public static void ResignZielgruppe(int[] ids, string sZielgruppeID, TgAssignmentType removingType, int? removingExecutedBy)
        {
	        // Removes each user from the same target group, one call per user.
	        foreach (int id in ids)
	        {
		        ResignZielgruppe(id, sZielgruppeID, removingType, removingExecutedBy);
            }
        }

        /// <summary>
        /// Benutzer aus Zielgruppen entfernen
        /// </summary>
        public static void ResignZielgruppen(int userId, string[] sZielgruppeIDs, TgAssignmentType removingType, int? removingExecutedBy)
        {
            // Removes one user from each listed target group, one call per id.
            foreach (string zielgruppeId in sZielgruppeIDs)
            {
                BOUser.ResignZielgruppe(userId, zielgruppeId, removingType, removingExecutedBy);
            }
        }


        /// <summary>
        /// Benutzer Rolle zuweisen
        /// </summary>
        public static void AssignRole(int userId, int roleId)
        {
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        inputParams.Add(new SqlParameter("@intUserId", userId));
	        inputParams.Add(new SqlParameter("@intRoleID", roleId));
	        DbAccess db = new DbAccess();
            try
            {
	            DataSet ds = null;
	            db.GetDataSetRows(out ds, "sp_ChangeUserRole", inputParams);
            }
            finally
            {
                db.CloseConnection();
            }
        }

    

        /// <summary>
        /// Role, language and doorpage flag are each sent without a value when null and converted
        /// to int otherwise. The user id is passed as the raw string.
        /// </summary>
        public static int Change(string sID, string sLanguageID, string sRoleID, string sViewDoorpage)
        {
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        inputParams.Add(new SqlParameter("@intUserId", sID));
	        if (sRoleID == null)
	        {
		        inputParams.Add(new SqlParameter("@intRoleId", SqlDbType.Int));
	        }
	        else
	        {
		        inputParams.Add(new SqlParameter("@intRoleId", Convert.ToInt32(sRoleID)));
	        }
	        if (sLanguageID == null)
	        {
		        inputParams.Add(new SqlParameter("@intLanguageID", SqlDbType.Int));
	        }
	        else
	        {
		        inputParams.Add(new SqlParameter("@intLanguageID", Convert.ToInt32(sLanguageID)));
	        }
	        if (sViewDoorpage == null)
	        {
		        inputParams.Add(new SqlParameter("@intViewDoorpage", SqlDbType.Int));
	        }
	        else
	        {
		        inputParams.Add(new SqlParameter("@intViewDoorpage", Convert.ToInt32(sViewDoorpage)));
	        }
	        DbAccess db = new DbAccess();
            try
            {
	            DataSet ds = null;
	            // Returns the int that GetDataSetRows reports for sp_ChangeUser. The DataSet it
	            // fills is not used.
	            return db.GetDataSetRows(out ds, "sp_ChangeUser", inputParams);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// User office property change - will change current user as well as
        /// insert a history record
        /// </summary>
        public static int ChangeWithHistory(int userId, string office)
        {
	        DbAccess db = new DbAccess();
	        List<SqlParameter> inputParams = new List<SqlParameter>();
	        inputParams.Add(new SqlParameter("@userId", userId));
	        inputParams.Add(new SqlParameter("@office", office));
	        try
	        {
				// Returns the count that Execute reports for the procedure.
				return db.Execute("sp_ChangeUserWithHistory", inputParams);
	        }
	        finally
	        {
		        db.CloseConnection();
	        }
        }
    }
}
