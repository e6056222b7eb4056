/*
 * Static user data-access helpers that each build SqlParameter lists and run one stored procedure
 * or database function. Most go through DbAccess; the two lookups at the end use Dapper on a
 * connection from Database.CreateConnection. They cover a paged user search, tutor-item assignment
 * and ordering, password and security-question storage, extended properties and external
 * identifiers. Nearly every method opens its own DbAccess and closes it in a finally or using
 * block. SaveExtendedUserProperty is the exception: given a caller's connection, it leaves that
 * connection open. Blank text filters and empty Guids are sent as typed parameters with no value
 * set rather than as literal values.
 */
namespace Veldabex.BizObjects
{
	#region using Statements

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;

	using Dapper;
	using WELRODOR.Utils;

	using Veldabex.BizObjects.DataAccess;
	using Veldabex.BizObjects.Exceptions;
	using Veldabex.BizObjects.Model.AdminTool;
	using Veldabex.Core;
	using Veldabex.Core.Enums;
	using Veldabex.DataAccess;


	#endregion

	public partial class BOUser : IApiUserData
	{
		#region new from airport search

		public static DataTable TalnoniaSearchUsers(Guid mandator_id, int intOrder, int cursorPos, int? maxRecords,
		    ref int maxRecordsInDatabase, string lastname, string surname, string descUserCn, string bossName, Guid firstSeminarId, Guid currentSeminarId)
		{
			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(new SqlParameter("@mandator_id", mandator_id));
			sqlparams.Add(new SqlParameter("@sortOrder", intOrder));
			sqlparams.Add(((-1 != cursorPos) ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", 1)));
			sqlparams.Add((maxRecords.HasValue && -1 != maxRecords) ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int));

			// The ref value goes in and is read back after the call, which is why the direction is
			// InputOutput.
			SqlParameter recordsInDatabase = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
			recordsInDatabase.Direction = ParameterDirection.InputOutput;
			sqlparams.Add(recordsInDatabase);

			// A filter of only whitespace, such as "  ", trims to empty and becomes null, so it is
			// sent like an absent filter. The same rule applies to the other three name filters
			// below.
			if(null != lastname)
			{
				lastname = lastname.Trim();
				if(lastname.Equals(String.Empty)) lastname = null;
			}
			sqlparams.Add((lastname != null) ? new SqlParameter("@lastName", lastname) : new SqlParameter("@lastName", SqlDbType.VarChar));

			if(null != surname)
			{
				surname = surname.Trim();
				if(surname.Equals(String.Empty)) surname = null;
			}
			sqlparams.Add((surname != null) ? new SqlParameter("@surname", surname) : new SqlParameter("@surname", SqlDbType.VarChar));

			if(null != descUserCn)
			{
				descUserCn = descUserCn.Trim();
				if(descUserCn.Equals(String.Empty)) descUserCn = null;
			}
			sqlparams.Add((descUserCn != null) ? new SqlParameter("@descUserCn", descUserCn) : new SqlParameter("@descUserCn", SqlDbType.VarChar));

			if(null != bossName)
			{
				bossName = bossName.Trim();
				if(bossName.Equals(String.Empty)) bossName = null;
			}
			sqlparams.Add((bossName != null) ? new SqlParameter("@bossName", bossName) : new SqlParameter("@bossName", SqlDbType.VarChar));

			// Guid.Empty stands for no seminar filter, so it is sent as a typed parameter with no
			// value instead of the zero Guid.
			sqlparams.Add((!firstSeminarId.Equals(Guid.Empty)) ? new SqlParameter("@FirstTalnoniaSeminarId", firstSeminarId) : new SqlParameter("@FirstTalnoniaSeminarId", SqlDbType.VarChar));

			sqlparams.Add((!currentSeminarId.Equals(Guid.Empty)) ? new SqlParameter("@CurrentTalnoniaSeminarId", currentSeminarId) : new SqlParameter("@CurrentTalnoniaSeminarId", SqlDbType.VarChar));


			DbAccess db = null;
			try
			{
				db = new DbAccess();
				DataSet oDs = null;
				int retVal = db.GetDataSetRows(out oDs, "sp_SearchUserTalnonia",
				    sqlparams);
				// A non-zero procedure result throws before maxRecordsInDatabase is updated, so
				// the caller's ref value keeps what it had.
				if(0 != retVal)
					throw new DatabaseException("sp_SearchUserTalnonia", retVal);

				// set value for out parameter
				maxRecordsInDatabase = Int32.Parse(recordsInDatabase.Value.ToString());
				// Only the first result table is returned; any further tables in the DataSet are
				// dropped.
				return oDs.Tables[0];
			} finally
			{
				// db is still null if the DbAccess constructor threw, hence the check before
				// closing.
				if(null != db)
					db.CloseConnection();
			}
		}

		#endregion new from airport search

		#region valnotix specific

		/// <summary>
		/// Evaluates fn_UserHasImporterID for the user. A result of 1 means true; null or any other
		/// integer means false. A result that is not a boxed int makes the cast throw.
		/// </summary>
		public static bool UserHasImporterID(int user_id)
		{
			const bool returnValue = false;
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@user_id", user_id));

			using (DbAccess db = new DbAccess())
			{
				try
				{
					object o = db.Execute("fn_UserHasImporterID", paramList);
					if(o != null)
						return (int)o == 1;
					return returnValue;
				} finally
				{
					if(null != db)
						db.CloseConnection();
				}
			}
		}

		#endregion valnotix specific

		public static bool UserHasOpenSession(int userId)
		{
			const bool returnValue = false;
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@intUserCn", userId));

			DbAccess db = new DbAccess();

			try
			{
				object o = db.ExecuteScalar("sp_UserHasOpenSession", paramList);
				if(o != null)
					return (int)o == 1;
				return returnValue;
			} finally
			{
				if(null != db)
					db.CloseConnection();
			}
		}

		/// <summary>
		/// gets the notification settings for the user from the database. May throw an exception.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public static DataRow SelectNotificationSettings(int userId)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@user_id", userId));

			DbAccess db = new DbAccess();
			try
			{
				// The procedure's return code is not checked, so a lookup that finds nothing shows
				// up only as an empty table.
				db.GetDataSetRows(out DataSet ds, "sp_GetUserNotificationSettings", paramList);
				// Only the first row of the first table is used; a user with no settings row
				// yields null.
				return ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
			} finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the procedure's scalar result as text, looked up by user and mandator together.
		/// </summary>
		public static string GetAgentID(int userID, Guid mandatorID)
		{
			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(new SqlParameter("@userID", userID));
			sqlparams.Add(new SqlParameter("@mandatorID", mandatorID));
			using (DbAccess db = new DbAccess())
			{
				return db.ExecuteScalar("sp_GetUserAgentID", sqlparams).ToString();
			}
		}

		/// <summary>
		/// Resolves the localized text for key through the current user, then fills it with the
		/// named user's data, compared against the current user's mandant.
		/// </summary>
		public static string ResourceStringWithUserName(string key, int userID, AppUser currentUser)
		{
			return StringWithUserName(currentUser.ResourceString(key), userID, currentUser.MandantId);
		}

		/// <summary>
		/// Fills placeholders {0} full name, {1} first name, {2} last name and {3} descUserCn. For
		/// example, "{0} ({3})" for first name A, last name B and descUserCn X1 gives "A B (X1)".
		/// Any failure while loading the user gives "N/A". A user who belongs to another mandator
		/// gives an empty string.
		/// </summary>
		public static string StringWithUserName(string msg, int userId, Guid mandator_id)
		{
			var fullname = default(string);
			var firstname = default(string);
			var lastname = default(string);
			var dso = default(string);
			var isDeleted = false;
			var usedMandator = Guid.Empty;

			try
			{
				// Any exception here, from the lookup or from a missing column or invalid Guid, is
				// caught below and ends in "N/A".
				var qData = SelectByID(userId); // fist search users not the deleted ones

				firstname = qData["firstname"].ToString();
				lastname = qData["lastname"].ToString();
				dso = qData["descUserCn"].ToString();
				usedMandator = new Guid(qData["mandator_id"].ToString());
			}
			catch
			{
				if(!mandator_id.Equals(Guid.Empty))
					usedMandator = mandator_id;
				log.Warn("Could not find user " + userId + " in users or deleted users");
				return "N/A";
			}

			// isDeleted stays false in this method, so only the mandator comparison decides
			// between the formatted text and an empty string.
			if(!isDeleted && usedMandator.Equals(mandator_id))
			{
				fullname = firstname + " " + lastname;
				msg = string.Format(msg, fullname, firstname, lastname, dso);
			}
			else
			{
				msg = string.Empty;
			}
			return msg;
		}

		/// <summary>
		/// Asks fn_UniqueUserAttribute whether attributeValue is already taken for attributeName
		/// within the mandator. userId may be null and is passed through as the parameter value.
		/// </summary>
		public static bool IsUserAttributeUnique(string attributeName, string attributeValue, Guid mandatorId, int? userId = null)
		{
			var parameters = new List<SqlParameter> {
				new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
				new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
				new SqlParameter("@userAttribute", SqlDbType.NVarChar) { Value = attributeName },
				new SqlParameter("@attributeValue", SqlDbType.NVarChar) { Value = attributeValue },
			};

			using(var dbAccess = new DbAccess())
			{
				// A result that cannot be parsed as int falls back to -99, which reaches the throw
				// below.
				var code = CommonHelper.SafeParse<int>(dbAccess.ExecuteScalarFunction("dbo.fn_UniqueUserAttribute", parameters), -99);

				// 0 means unique and -1 means taken. Every other code, including the -99 fallback,
				// raises DatabaseException.
				switch (code)
				{
					case 0:
						return true;
					case -1:
						return false;
				}

				throw new DatabaseException("fn_UniqueUserAttribute", code);
			}
		}

 		/// <summary>
 		/// Empty Guids are sent as UniqueIdentifier parameters with no value set. The procedure's
 		/// result is returned unchanged.
 		/// </summary>
 		public static int UpdateExtendedUserData(Int32 userId, Guid firstTalnoniaSeminarId, Guid currentTalnoniaSeminarId)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@intUserCn", userId));
			paramList.Add(((!firstTalnoniaSeminarId.Equals(Guid.Empty)) ? new SqlParameter("@firstTalnoniaSeminarId", firstTalnoniaSeminarId) : new SqlParameter("@firstTalnoniaSeminarId", SqlDbType.UniqueIdentifier)));
			paramList.Add(((!currentTalnoniaSeminarId.Equals(Guid.Empty)) ? new SqlParameter("@currentTalnoniaSeminarId", currentTalnoniaSeminarId) : new SqlParameter("@currentTalnoniaSeminarId", SqlDbType.UniqueIdentifier)));

			DbAccess db = new DbAccess();
			try
			{
				return db.Execute("sp_ChangeExtendedUserData", paramList);
			}
			finally
			{
				if(null != db)
					db.CloseConnection();
			}
		}

 		public static int SaveExtendedUserProperty(Int32 userId, Dictionary<string, string> extendedAttributes, Guid mandator_id, SqlConnection conn = null)
		{
			// With a caller-supplied connection, DbAccess wraps it and the connection stays owned
			// by the caller. The finally block only closes connections this method opened itself.
			DbAccess db = conn == null ? new DbAccess() : new DbAccess(conn, null);
			int retVal = -1;
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@userId", userId));
			paramList.Add(new SqlParameter("@mandator_id", mandator_id));
			foreach(string key in extendedAttributes.Keys)
			{
				// Entries with a null or empty value are skipped rather than sent, so they are not
				// passed to the procedure at all.
				if(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(extendedAttributes[key]))
				{
					paramList.Add(new SqlParameter("@" + key, extendedAttributes[key]));
				}
			}

			try
			{
				retVal = db.Execute("sp_SetExtendedUserProperty", paramList);
			}

			finally
			{
				if(null == conn)
					db.CloseConnection();
			}
			return retVal;
		}

		/// <summary>
		/// onlyAssigned is sent as 1 or 0. Only the first result table is returned.
		/// </summary>
		public static DataTable GetTutorItems(int user_id, int itemType, int language_id, bool onlyAssigned)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(new SqlParameter("@user_id", user_id));
			sqlparams.Add(new SqlParameter("@itemType", itemType));
			sqlparams.Add(new SqlParameter("@language_id", language_id));
			sqlparams.Add(new SqlParameter("@onlyAssigned", onlyAssigned ? 1 : 0));

			try
			{
				return db.GetDataSetRows("sp_GetTutorItems", sqlparams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// A procedure result of 1 returns false before anything else runs. Otherwise the item's
		/// search results are removed and an ActDeleteItem action is logged under the current
		/// user's mandator, and true is returned.
		/// </summary>
		public static bool DeleteUserItemPhysical(AppUser currentUser, int user_id, Guid? item_id)
		{
			Guid mandator_id = currentUser.Mandator.Id;
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(new SqlParameter("@user_id", user_id));
			sqlparams.Add(new SqlParameter("@item_id", item_id));

			try
			{
				// Stopping here on 1 keeps search-result cleanup and logging from running for a
				// delete the procedure reports as not done.
				if(db.Execute("sp_DeleteUserItemPhysical", sqlparams) == 1)
					return false;

				BOSearch.DeleteSearchResultsPhysical(item_id);
				AppUser.LogAction(CommonHelper.GetGuid(mandator_id), currentUser.UserId, EnumAction.ActDeleteItem, "User item deleted.", 0, item_id);
			}
			finally
			{
				db.CloseConnection();
			}
			return true;
		}

		/// <summary>
		/// itemId must be Guid text, or the Guid constructor throws before any database work. The
		/// procedure's result is ignored.
		/// </summary>
		public static void AssignItem(int userId, string itemId, int sortOrder)
		{
			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(new SqlParameter("@user_id", userId));
			sqlparams.Add(new SqlParameter("@item_id", new Guid(itemId)));
			sqlparams.Add(new SqlParameter("@sortOrder", sortOrder));

			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_InsertTutorItem", sqlparams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		public static DataTable SelectTutorsForTheme(Guid theme_id, Guid mandator_id)
		{
			return SelectUsersForItem(theme_id, mandator_id, SortSpec.Undef, null);
		}

		public static DataTable SelectTutorsForTheme(Guid theme_id, Guid mandator_id, string searchPattern)
		{
			return SelectUsersForItem(theme_id, mandator_id, SortSpec.Undef, searchPattern);
		}


		public static DataTable SelectUsersForItem(Guid item_id, Guid mandator_id)
		{
			return SelectUsersForItem(item_id, mandator_id, SortSpec.LastNameAsc, null);
		}

		public static DataTable SelectUsersForItem(Guid item_id, Guid mandator_id, string searchPattern)
		{
			return SelectUsersForItem(item_id, mandator_id, SortSpec.LastNameAsc, searchPattern);
		}


		public static DataTable SelectUsersForItem(Guid item_id, Guid mandator_id, SortSpec nSortSpec, string searchPattern)
		{
			DbAccess db = new DbAccess();

			if (!string.IsNullOrEmpty(searchPattern))
			{
				searchPattern = $"%{searchPattern}%";
			}

			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(new SqlParameter("@item_id", item_id));
			sqlparams.Add(new SqlParameter("@mandator_id", mandator_id));
			sqlparams.Add((string.IsNullOrEmpty(searchPattern)) ? new SqlParameter("@pattern", SqlDbType.VarChar): new SqlParameter("@pattern", searchPattern));
			sqlparams.Add((SortSpec.Undef != nSortSpec) ? new SqlParameter("@sortOrder", (int)nSortSpec) : new SqlParameter("@sortOrder", SqlDbType.Int));

			try
			{
				DataSet ds = db.GetDataSetRows("sp_GetUsersForItem", sqlparams);
				if(null != ds && ds.Tables.Count > 0)
				{
					return ds.Tables[0];
				}
			} finally
			{
				db.CloseConnection();
			}
			// Reached when the procedure returns no DataSet or no tables, so callers must handle
			// null.
			return null;
		}

		/// <summary>
		/// Counts the theme's tutors with no search pattern; true only when at least one row comes
		/// back.
		/// </summary>
		public static bool HasThemeTutors(Guid theme_id, Guid mandator_id)
		{
			DataTable dt = SelectTutorsForTheme(theme_id, mandator_id, null);
			return (dt != null && dt.Rows.Count > 0);
		}


		public static DataTable GetTutorsForItems(AppUser requestingUser, Guid? item_id, string filter, string login, string division, int sortOrder, int? recordsPerPage, int cursorPos, out int totalRecords)
		{
			totalRecords = 0;

			var (pattern1, pattern2) = DbUtil.SplitSeachPattern(filter, true);

			var paramList = new List<SqlParameter>
			{
				new SqlParameter("@mandator_id", requestingUser.Mandator.Id),
				new SqlParameter("@requestingUserId", requestingUser.UserId),
				new SqlParameter("@requestingUserCanSeeAllOus", true),
				new SqlParameter("@pattern1", pattern1),
				new SqlParameter("@pattern2", pattern2),
				new SqlParameter("@cursorPos", cursorPos),
				new SqlParameter("@sortOrder", sortOrder)
			};

			// Optional filters are added only when set, so when one is absent the procedure
			// receives no parameter of that name.
			if(item_id.HasValue)
			{
				paramList.Add(new SqlParameter("@item_id", item_id));
			}
			if (!string.IsNullOrEmpty(login))
			{
				paramList.Add(new SqlParameter("@login", login));
			}
			if (!string.IsNullOrEmpty(division))
			{
				paramList.Add(new SqlParameter("@division", division));
			}
			if (recordsPerPage.HasValue)
			{
				paramList.Add(new SqlParameter("@recordsPerPage", recordsPerPage));
			}


			using (var dbAccess = new DbAccess())
			{
				var result = dbAccess.GetDataSetRows("sp_GetTutorsForItem", paramList);

				if(result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
				{
					// The total is read from the first row's recordsInDatabase column, with 0 as
					// the fallback passed to GetInt.
					totalRecords = CommonHelper.GetInt(result.Tables[0].Rows[0]["recordsInDatabase"], 0);
				}
				return result.Tables[0];
			}
		}

		public static void ReorderTutorsOnTheme(List<int> tutors, Guid theme_id, int newIndex)
		{
			List<SqlParameter> sqlparams = new List<SqlParameter>();
			sqlparams.Add(DbUtil.Param("@tutors", tutors));
			sqlparams.Add(new SqlParameter("@theme_id", theme_id));
			sqlparams.Add(new SqlParameter("@sortIndex", newIndex));

			DbAccess db = null;
			try
			{
				db = new DbAccess();
				db.Execute("sp_ReorderTutorsOnTheme", sqlparams);
			} finally
			{
				if(null != db)
					db.CloseConnection();
			}
		}

 		/// <summary>
 		/// A null or empty list returns without a database call. The filter, login and division
 		/// inputs mirror GetTutorsForItems. Here the all-org-units flag comes from the user's
 		/// FcnIsAuthorizedForAllOrgUnits function instead of being fixed to true.
 		/// </summary>
 		public static void MoveTutorOnThemeToPage(List<int> usersList, AppUser requestingUser, Guid item_id, string filter, string login, string division, int pageIndex, int recordsPerPage)
		{
			if(usersList == null || usersList.Count == 0)
				return;

			var (pattern1, pattern2) = DbUtil.SplitSeachPattern(filter, true);

			List<SqlParameter> sqlparams = new List<SqlParameter>()
			{
				DbUtil.Param("@users", usersList),
				new SqlParameter("@mandator_id", requestingUser.Mandator.Id),
				new SqlParameter("@requestingUserId", requestingUser.UserId),
				new SqlParameter("@requestingUserCanSeeAllOus", requestingUser.HasFunction(Function.FcnIsAuthorizedForAllOrgUnits)),
				new SqlParameter("@item_id", item_id),
				new SqlParameter("@pageIndex", pageIndex),
				new SqlParameter("@pageSize", recordsPerPage),
				new SqlParameter("@pattern1", SqlDbType.NVarChar) {Value = pattern1},
				new SqlParameter("@pattern2", SqlDbType.NVarChar) {Value = pattern2},
				new SqlParameter("@login", SqlDbType.NVarChar) {Value = login},
				new SqlParameter("@division", SqlDbType.NVarChar) {Value = division},
			};

			using(DbAccess db = new DbAccess())
			{
				db.Execute("sp_MoveTutorOnThemeToPage", sqlparams);
			}
		}

		public static bool SetUserPassword(int userId, string newPassword, DateTime? passwordChangedDate, int PasswordHistoryLength, bool forceEnteringNewPasswordOnLogin = false, int? currentUserId = null)
		{
			List<SqlParameter> paramList = new List<SqlParameter>()
			{
				new SqlParameter("@intUserCn", userId),
				new SqlParameter("@newPassword", Cryptor.OneWayEncription(newPassword)),
				passwordChangedDate.HasValue ? new SqlParameter("@passwordChangedDate", passwordChangedDate) : new SqlParameter("@passwordChangedDate", SqlDbType.DateTime)
				, new SqlParameter("@passwordHistoryLength", PasswordHistoryLength)
				, new SqlParameter("@forceEnteringNewPasswordOnLogin", forceEnteringNewPasswordOnLogin ? 1 : 0)
			};

			if(currentUserId.HasValue)
				paramList.Add(new SqlParameter("@currentUserId", currentUserId));

			var returnValue = -1;
			try
			{
				using(var db = new DbAccess())
				{
					returnValue = db.Execute("sp_SetUserPassword", paramList);
				}
			}
			catch (SqlException)
			{
				log.ErrorFormat("Failed to set user password for user ID '{0}'", userId);
			}
			return returnValue == 0;
		}

		/// <summary>
		/// Loads the user's stored password history and checks the plain new password against each
		/// entry with Cryptor.VerifyPassword. It returns true at the first match and false when no
		/// entry matches or no history exists.
		/// </summary>
		public static bool IsPasswordAlreadyUsed(int userId, string newPassword)
		{
			List<SqlParameter> paramList = new List<SqlParameter>(1)
			{
				new SqlParameter("@user_id", userId)
			};

			DbAccess db = new DbAccess();
			try
			{
				db.GetDataSetRows(out DataSet ds, "sp_GetPasswordHistories", paramList);
				if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				{
					foreach (DataRow welcomeDataRow in ds.Tables[0].Rows)
					{
						if (Cryptor.VerifyPassword(welcomeDataRow["password"].ToString(), newPassword, false))
						{
							return true;
						}
					}
				}
			}
			finally
			{
				db.CloseConnection();
			}
			return false;
		}

		/// <summary>
		/// Rejects a non-positive id or null question or answer without calling the database.
		/// Otherwise true only when sp_SetUserQandA returns 0.
		/// </summary>
		public static bool SetUserQandA(int userId, string question, string answer)
		{
			if(userId <= 0 || question == null || answer == null)
				return false;

			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@intUserCn", userId));
			paramList.Add(new SqlParameter("@question", question));
			paramList.Add(new SqlParameter("@answer", answer));

			using (DbAccess db = new DbAccess())
			{
				int ret_val = db.Execute("sp_SetUserQandA", paramList);
				return ret_val == 0;
			}
		}

		public static UserQandA SelectUserQandA(string logon, Guid mandantid, int userid)
		{
			// The internal lookup may return null, and that null is handed to the UserQandA
			// constructor as is.
			return new UserQandA(SelectUserQandAInternal(logon, mandantid, userid));
		}

		private static DataTable SelectUserQandAInternal(string logon, Guid mandantid, int userid)
		{
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@mandatorid", mandantid));
			// A non-null logon takes precedence, so only one of @username or @userid is ever sent
			// and userid is ignored whenever logon is given.
			if (logon != null)
				paramList.Add(new SqlParameter("@username", logon));
			else
				paramList.Add(new SqlParameter("@userid", userid));

			DbAccess db = new DbAccess();
			try
			{
				db.GetDataSetRows(out DataSet ds, "sp_GetUserQandA", paramList);
				return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0] : null;
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Exposes UserViewComparerInstance as the equality comparer for UserModel; the two
		/// properties below do the same for their own types.
		/// </summary>
		public static IEqualityComparer<UserModel> UserViewComparer => UserViewComparerInstance;

		public static IEqualityComparer<ContactData> ContactDataComparer => ContactDataComparerInstance;

		public static IEqualityComparer<GDV.UserAttributes> UserAttributesComparer => UserAttributesComparerInstance;

		/// <summary>
		/// Returns the result of sp_AssignUserExternalId, or -1 is never observed because an
		/// exception from Execute skips the return.
		/// </summary>
		public static int AssignExternalId(int userId, string externalId)
		{
			int returnValue = -1;
			DbAccess db = new DbAccess();
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@user_id", userId));
			paramList.Add(new SqlParameter("@external_id", externalId));
			try
			{
				returnValue = db.Execute("sp_AssignUserExternalId", paramList);
			}
			finally
			{
				if(null != db)
					db.CloseConnection();
			}
			return returnValue;

		}

		/// <summary>
		/// A null azureId, gutberatenId, netucateId or viteroId becomes a parameter whose value is
		/// null. The procedure's result is returned.
		/// </summary>
		public static int SaveUserExternalReferences(int userId, Guid? azureId, string gutberatenId, string netucateId, int? viteroId)
		{
			var db = new DbAccess();
			int returnValue = -1;
			List<SqlParameter> paramList = new List<SqlParameter>();
			paramList.Add(new SqlParameter("@userId", userId));
			paramList.Add(new SqlParameter("@azureId", azureId));
			paramList.Add(new SqlParameter("@gutberatenId", gutberatenId));
			paramList.Add(new SqlParameter("@netucateId", netucateId));
			paramList.Add(new SqlParameter("@viteroId", viteroId));

			try
			{
				returnValue = db.Execute("sp_SetUserExternalReferences", paramList);
			}
			finally
			{
				db.CloseConnection();
			}

			return returnValue;
		}

		public static int? GetUserIdByEmployeeId(string employeeId, Guid mandator_id)
		{
			try
			{
				var dp = new DynamicParameters(new {mandator_id = mandator_id, employee_id=employeeId});
				using (var connection = Database.CreateConnection())
				{
					connection.Open();
					var result = connection.ExecuteScalar("sp_GetUserIdByEmployeeId", dp, null, Database.CommandTimeout, CommandType.StoredProcedure);
					return CommonHelper.GetInt(result);
				}
			}
			catch (SqlException sqle)
			{
				log.Error("DB call in Get failed", sqle);
			}
			catch (Exception e)
			{
				log.Error("DB call in Get failed", e);
			}
			return null;
		}
		/// <summary>
		/// Same pattern as GetUserIdByEmployeeId. When no login matches, Dapper's null scalar makes
		/// ToString throw; the general catch logs that and returns null.
		/// </summary>
		public static string GetUserLoginBySSOId(string ssoId, Guid mandator_id)
		{
			try
			{
				var dp = new DynamicParameters(new {mandator_id = mandator_id, sso_id=ssoId});
				using (var connection = Database.CreateConnection())
				{
					connection.Open();
					return connection.ExecuteScalar("sp_GetUserLoginBySsoId", dp, null, Database.CommandTimeout, CommandType.StoredProcedure).ToString();
				}
			}
			catch (SqlException sqle)
			{
				log.Error("DB call in Get failed", sqle);
			}
			catch (Exception e)
			{
				log.Error("DB call in Get failed", e);
			}
			return null;
		}
	}
}
