/*
 * Role and permission lookups and edits for one mandator, each run through the stored procedures
 * behind DbAccess. Every method is static and builds its own SqlParameter list, opens its own
 * DbAccess, and turns a non-zero procedure result into a DatabaseException. The role checks
 * (IsAdminOrPlattformAdmin, IsPlattformAdmin, RoleNameToRoleId) all reuse Select and compare its
 * "id" or "name" columns. Room exclusions are stored rows: DenyRoleRoomAccess creates one,
 * GrantRoleRoomAccess deletes it, and ExcludedRooms reads them back. No state is shared between
 * calls, so each method needs a round trip to the database.
 */
using Veldabex.DataAccess;
using Veldabex.BizObjects.Exceptions;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using log4net;
using System;
using System.Linq;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Exposed to COM, so its public static members and constants can be reached from COM clients
    /// as well as from .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class BORole
    {

        /// <summary>
        /// Role ids that the check methods compare against the "id" column returned by sp_GetRoles.
        /// </summary>
        public const int ROLE_ID_PLATTFORMADMIN = 100;
        public const int ROLE_ID_ADMINISTRATOR = 90;
        public const int ROLE_ID_COORDINATOR = 80;
        public const int ROLE_ID_USER_ADMIN = 70;
        public const int ROLE_ID_CPM = 60;
        public const int ROLE_ID_MDL = 50;
        public const int ROLE_ID_AUTHOR = 40;
        public const int ROLE_ID_TRAINER = 30;
        public const int ROLE_ID_LEARNER = 10;
        public const int ROLE_ID_API = 5;
        public const int ROLE_ID_ANONYMOUS = 0;

        private static readonly ILog log = LogManager.GetLogger(typeof(BORole));

        // gibt eine Liste alle Rollen die der User hat zurück
        public static DataTable Select(int userId, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();

            // A userId of zero or below is sent as a typed parameter with no value, so the
            // procedure receives a database null instead of the number.
            if (userId > 0)
                parameterList.Add(new SqlParameter("@intUserCn", userId));
            else
                parameterList.Add(new SqlParameter("@intUserCn", SqlDbType.Int));

            // Guid.Empty is treated the same way: the mandator parameter is sent with no value
            // rather than as the all-zero guid.
            if (mandator_id != Guid.Empty)
                parameterList.Add(new SqlParameter("@mandator_id", mandator_id));
            else
                parameterList.Add(new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier));

            using (DbAccess dbAccess = new DbAccess())
            {
                DataSet ds;
                // The procedure's return code is written to result and the rows go into ds; any
                // non-zero code is raised as an exception before ds is touched.
                int result = dbAccess.GetDataSetRows(out ds, "sp_GetRoles", parameterList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_GetRoles", result);
                }
                // Only the first table is used; callers below read its "id" and "name" columns.
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Denying access inserts a role/room row through sp_CreateRolesRooms, which is the kind of
        /// row ExcludedRooms later reports.
        /// </summary>
        public static void DenyRoleRoomAccess(int role_id, string roomCodekey, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@role_id", role_id));
            parameterList.Add(new SqlParameter("@roomCodekey", roomCodekey));
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                int result = dbAccess.Execute("sp_CreateRolesRooms", parameterList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_CreateRolesRooms", result);
                }
            }
            finally
            {
                // The connection is closed in finally, so it is released even when the
                // DatabaseException is thrown.
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Granting access removes the role/room row through sp_DeleteRolesRoomsPhysical, undoing
        /// what DenyRoleRoomAccess stored.
        /// </summary>
        public static void GrantRoleRoomAccess(int role_id, string roomCodekey, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@role_id", role_id));
            parameterList.Add(new SqlParameter("@roomCodekey", roomCodekey));
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                int result = dbAccess.Execute("sp_DeleteRolesRoomsPhysical", parameterList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_DeleteRolesRoomsPhysical", result);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the room code keys stored for the role and mandator, as produced by
        /// DenyRoleRoomAccess.
        /// </summary>
        public static HashSet<string> ExcludedRooms(int role_id, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@role_id", role_id));
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet ds = null;
                int result = dbAccess.GetDataSetRows(out ds, "sp_GetRolesRooms", parameterList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_GetRolesRooms", result);
                }

                HashSet<string> roomCodes = new HashSet<string>();

                // Unlike the other readers, this one checks that a table came back, so an empty
                // DataSet gives an empty set instead of an index error.
                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Rows with a null roomCodekey are skipped, and the HashSet drops
                        // duplicate codes.
                        if (!dr.IsNull("roomCodekey"))
                        {
                            roomCodes.Add(dr["roomCodekey"].ToString());
                        }
                    }
                }

                return roomCodes;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the raw return code of sp_GetRightByRoleIdAndFunctionId; callers read a value
        /// above zero as the role having that function.
        /// </summary>
        public static int IsRoleWithFunction(int intRoleId, int intFunctionID, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@role_id", intRoleId));
            parameterList.Add(new SqlParameter("@function_id", intFunctionID));
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                return dbAccess.Execute("sp_GetRightByRoleIdAndFunctionId", parameterList);
            }
            catch (Exception ex)
            {
                // Any exception from Execute is wrapped in a DatabaseException carrying its
                // message and a code of -1.
                throw new DatabaseException(ex.Message, "sp_GetRightByRoleIdAndFunctionId", -1);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }



        /// <summary>
        /// Prüft, ob eine Rolle irgendeine Berechtigung für die 
        /// Fragenverwaltung besitzt.
        /// </summary>
        /// <param name="roleId">Rolle des Nutzers.</param>
        /// <returns><see langword="true" /> wenn <paramref name="roleId"/> irgendeine 
        /// Berechtigung in der Fragenverwaltung besitzt; ansonsten <see langword="false" />.
        /// </returns>
        public static Boolean HasRoleAnyQuestionManagementFunction (int roleId, Guid mandatorId)
        {
            const int FunctionId_QuestionManagement_QuestionCatalogCreate = 118;
            const int FunctionId_QuestionManagement_QuestionCatalogEditThird = 115;
            const int FunctionId_QuestionManagement_QuestionCatalogEditSelf = 108;
            const int FunctionId_QuestionManagement_QuestionCatalogEditFull = 109;           

            // The || chain stops at the first function the role has, so at most four separate
            // database calls are made, in the order EditSelf, EditFull, EditThird, Create.
            Boolean result = (IsRoleWithFunction (roleId, FunctionId_QuestionManagement_QuestionCatalogEditSelf, mandatorId) > 0) || 
                                (IsRoleWithFunction (roleId, FunctionId_QuestionManagement_QuestionCatalogEditFull, mandatorId) > 0) ||
                                (IsRoleWithFunction (roleId, FunctionId_QuestionManagement_QuestionCatalogEditThird, mandatorId) > 0) ||
                                (IsRoleWithFunction (roleId, FunctionId_QuestionManagement_QuestionCatalogCreate, mandatorId) > 0);

            return result;
        }


        /// <summary>
        /// Scans the user's roles from Select and returns true on the first row whose id is either
        /// the platform admin or the administrator id.
        /// </summary>
        public static Boolean IsAdminOrPlattformAdmin(int userId, Guid mandatorId)
        {
            foreach (DataRow dr in Select(userId, mandatorId).Rows)
            {
                // The direct cast assumes "id" holds a non-null int; a DBNull or another type
                // would throw InvalidCastException.
                int roleId = (int)dr["id"];
                if (roleId == ROLE_ID_PLATTFORMADMIN || roleId == ROLE_ID_ADMINISTRATOR)
                {
                    return true;
                }
            }
            return false;
        }

        public static Boolean IsPlattformAdmin (int userId, Guid mandatorId)
        {
            // Same test as the AppUser overload below, written with LINQ; Field<int> throws if an
            // "id" value is null.
            var roles = Select(userId, mandatorId).AsEnumerable();
            return roles.Any(role => role.Field<int>("id") == ROLE_ID_PLATTFORMADMIN);  
        }


        /// <summary>
        /// Takes the user id and mandator id from the AppUser, so a null user throws before any
        /// database call.
        /// </summary>
        public static Boolean IsPlattformAdmin (AppUser user)
        {
            foreach (DataRow dr in Select(user.UserId, user.MandantId).Rows)
            {
                Int32 roleId = (Int32)dr["id"];

                if (roleId == BORole.ROLE_ID_PLATTFORMADMIN)
                    return true;
            }

            return false;
        }


        public static void ApplyRoleFunction(int intRoleId, int intFunctionID, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@role_id", intRoleId));
            parameterList.Add(new SqlParameter("@function_id", intFunctionID));
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            // Execute runs before the try block, so only the result check and the
            // DatabaseException it may raise are covered by the finally that closes the
            // connection.
            int result = dbAccess.Execute("sp_ApplyFunctionToRole", parameterList);
            try
            {
                if (result != 0)
                {
                    // The exception carries -1, not the procedure's actual return code.
                    throw new DatabaseException("sp_ApplyFunctionToRole", -1);
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        public static void RemoveRoleFunction(int intRoleId, int intFunctionID, Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@role_id", intRoleId));
            parameterList.Add(new SqlParameter("@function_id", intFunctionID));
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();

            try
            {
                // A non-zero return code from removing the function is reported as -1.
                if (dbAccess.Execute("sp_RemoveFunctionFromRole", parameterList) != 0)
                    throw new DatabaseException("sp_RemoveFunctionFromRole", -1);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Resets the role/function assignments for the mandator through
        /// sp_SetRolesFunctionsToDefault, reporting any non-zero code as -1.
        /// </summary>
        public static void SetRolesFunctionsToDefault(Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();

            try
            {
                if (dbAccess.Execute("sp_SetRolesFunctionsToDefault", parameterList) != 0)
                    throw new DatabaseException("sp_SetRolesFunctionsToDefault", -1);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        public static DataTable GetRolesFunctions(Guid mandator_id)
        {

            List<SqlParameter> parameterList = new List<SqlParameter>();
            // For Guid.Empty the mandator parameter is left out entirely, whereas Select sends it
            // as a null value.
            if (mandator_id != Guid.Empty)
                parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            try
            { 
                DataSet ds;
                int result = dbAccess.GetDataSetRows(out ds, "sp_GetRolesFunctions", parameterList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_GetRolesFunctions", result);
                }
                return ds.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the first table from sp_GetRoleFunctionGrid for the mandator; the Guid is passed
        /// as given, even when it is empty.
        /// </summary>
        public static DataTable GetRoleFuncMatrix(Guid mandator_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet ds;
                int result = dbAccess.GetDataSetRows(out ds, "sp_GetRoleFunctionGrid", parameterList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_GetRoleFunctionGrid", result);
                }
                return ds.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        public static int RoleNameToRoleId(string roleName, Guid mandator_id, int defaultRole)
        {
            // Passing 0 makes Select send a null user id, so the roles are looked up without a
            // user filter on the parameter side.
            var roles = Select(0, mandator_id).AsEnumerable();

            // The name comparison is case-sensitive; SingleOrDefault returns null when no row
            // matches and throws when two rows share the name.
            int? roleId = roles.Where(role => role.Field<string>("name") == roleName)
                .Select(role => role.Field<int?>("id"))
                .SingleOrDefault();

            // An unknown name yields defaultRole, e.g. RoleNameToRoleId("x", m, ROLE_ID_LEARNER)
            // returns 10 when no role is named "x".
            if (roleId == null)
                return defaultRole;

            return roleId.Value;
        }

    }
}
