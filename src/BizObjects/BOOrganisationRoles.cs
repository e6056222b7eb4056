using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Organisation roles (boss roles of the user management's boss hierarchy) and the users who hold them.
    /// </summary>
    [ComVisible(true)]
    public class BOOrganisationRoles
    {
        private static readonly BOOrganisationRoles _instance = new BOOrganisationRoles();

        /// <summary>
        /// Which notifications a role receives (column notifyType); <see cref="Undef"/>: all roles, whatever they receive.
        /// </summary>
        public enum NotifyType
        {
            Undef = 0
        }

        public static BOOrganisationRoles Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The organisation roles of the mandator (id, title, ...) with user_id set where <paramref name="userId"/> holds the role.
        /// </summary>
        public DataTable GetOrganisationRolesOfUser(Guid mandatorId, NotifyType notifyType, int userId)
        {
            const string sp = "sp_GetOrganisationRolesOfUser";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@notifyType", SqlDbType.Int) { Value = (int)notifyType },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId }
            };

            return DbProcedures.GetTable(sp, parms, "user " + userId);
        }

        /// <summary>
        /// Gives the user the organisation role (<paramref name="hasRole"/> true) or takes it from the user.
        /// </summary>
        public void UpdateUserHasOrganisationRole(int userId, bool hasRole, Guid organisationRoleId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@hasRole", SqlDbType.Bit) { Value = hasRole },
                new SqlParameter("@organisationRole_id", SqlDbType.UniqueIdentifier) { Value = organisationRoleId }
            };
            DbProcedures.Execute("sp_UpdateUserHasOrganisationRole", parms);
        }

        /// <summary>
        /// Makes the user hold the organisation role for <paramref name="forUserId"/> (<paramref name="hasRole"/> true), e.g. as boss of
        /// a new user, or ends it.
        /// </summary>
        public void UpdateUserHasOrganisationRoleFor(int userId, bool hasRole, Guid organisationRoleId, int forUserId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@hasRole", SqlDbType.Bit) { Value = hasRole },
                new SqlParameter("@organisationRole_id", SqlDbType.UniqueIdentifier) { Value = organisationRoleId },
                new SqlParameter("@for_user_id", SqlDbType.Int) { Value = forUserId }
            };
            DbProcedures.Execute("sp_UpdateUserHasOrganisationRoleFor", parms);
        }
    }
}
