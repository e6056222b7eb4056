/*
 * Reads and writes a user's organisation-unit assignments and positions through SQL Server stored
 * procedures and one table-valued function, using Dapper. Every method opens its own connection
 * from Database.CreateConnection, runs a single command with Database.CommandTimeout and disposes
 * the connection before returning, so calls share no state and need no order. Most instance
 * methods pass the requesting user's id, the visibility flag and, except
 * GetUserVisibleOrgUnitsTitles, the mandator id to the database, which does any filtering. The two
 * static methods take only the target user. Positions travel as ints and are cast to or from
 * OrganisationUnitPosition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    [ComVisible(true)]
    public class BOUsersOrganisations
    {
        public Dictionary<Guid, OrganisationUnitPosition> GetAssignedOrgUnitsByRequestor(int targetUserId, int requestingUserId, Guid requestingUserMandatorId, bool canRequestingUserSeeAllOrgUnits)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                var parameters = new
                {
                    user_id = targetUserId,
                    requesting_user_id = requestingUserId,
                    requesting_user_mandator_id = requestingUserMandatorId,
                    can_requesting_user_see_all_orgunits = canRequestingUserSeeAllOrgUnits
                };
                // Rows come back as dynamic objects: the key is read from organisationUnit_id
                // through CommonHelper.GetGuid, and the int position column is cast to the enum.
                // If the procedure returned the same unit twice, ToDictionary would throw
                // ArgumentException instead of keeping one entry.
                return connection.Query("sp_GetAssignedUserOrganisationUnitsByRequestor", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                    .ToDictionary(key => (Guid)CommonHelper.GetGuid(key.organisationUnit_id), val => (OrganisationUnitPosition)(int)val.position);
            }
        }

        /// <summary>
        /// isManualAssignment defaults to true and is passed through unchanged as
        /// is_manual_assignment, so automatic callers must pass false explicitly.
        /// </summary>
        public void AssignOrgUnitsToUser(int targetUserId, Dictionary<Guid, OrganisationUnitPosition> organisationUnits, int requestingUserId, Guid requestingUserMandatorId, bool canRequestingUserSeeAllOrgUnits, bool isManualAssignment = true)
        {
            // The table is built before any connection is opened, so a null dictionary fails in
            // Select without touching the database. Each enum value becomes its int, and the
            // columns named key and value are sent as dbo.typeGuidIntPairs, so their order and
            // types must line up with that table type.
            var paramTable = DbUtil.ConvertPairsToDataTable(organisationUnits.Select(kvp => new KeyValuePair<Guid, int>(kvp.Key, (int)kvp.Value)), "key", "value");
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                var parameters = new
                {
                    user_id = targetUserId,
                    units_data = paramTable.AsTableValuedParameter("dbo.typeGuidIntPairs"),
                    requesting_user_id = requestingUserId,
                    requesting_user_mandator_id = requestingUserMandatorId,
                    can_requesting_user_see_all_orgunits = canRequestingUserSeeAllOrgUnits,
                    is_manual_assignment = isManualAssignment
                };
                // The whole assignment set goes in one call, so any per-unit handling happens
                // inside the procedure.
                connection.Execute("sp_AssignOrganisationUnitsToUser", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);
            }
        }

        public List<OrgUnitPositionNode> GetUserOrgUnitsAndPositionsTree(int targetUserId, int requestingUserId, Guid requestingUserMandatorId, bool canRequestingUserSeeAllOrgUnits, out bool canRequestingUserSeeAllAssignedOrgUnits)
        {
            DynamicParameters parameters = new
                DynamicParameters(new
                {
                    user_id = targetUserId,
                    requesting_user_id = requestingUserId,
                    requesting_user_mandator_id = requestingUserMandatorId,
                    can_requesting_user_see_all_orgunits = canRequestingUserSeeAllOrgUnits,
                });
            // The output parameter is added to the same DynamicParameters object that is passed to
            // Query, because Dapper writes output values back into that object.
            parameters.Add("canRequestingUserSeeAllAssignedOrgUnits", null, DbType.Boolean, direction: ParameterDirection.Output);
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                var orgUnitsPosTree = connection.Query<OrgUnitPositionNode>("sp_GetUserOrgUnitsAndPositionsTree", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
                // This is read only after ToList has consumed every row, because SQL Server
                // returns output parameter values after the result set.
                canRequestingUserSeeAllAssignedOrgUnits = parameters.Get<bool>("canRequestingUserSeeAllAssignedOrgUnits");
                return orgUnitsPosTree;
            }
        }

        public bool IsUserNotAssigned(int targetUserId)
        {
            DynamicParameters parameters = new
                DynamicParameters(new { user_id = targetUserId, });
            // The procedure does its work with Execute. The answer comes only from this output
            // parameter, not from a result set.
            parameters.Add("isNotAssigned", null, DbType.Boolean, direction: ParameterDirection.Output);
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                connection.Execute("sp_IsUserNotAssigned", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);
                return parameters.Get<bool>("isNotAssigned");
            }
        }

        /// <summary>
        /// Unlike the other visibility-aware methods, this one sends no mandator id.
        /// </summary>
        public List<string> GetUserVisibleOrgUnitsTitles(int targetUserId, int requestingUserId, bool canRequestingUserSeeAllOrgUnits)
        {
            DynamicParameters parameters = new
                DynamicParameters(new
                {
                    user_id = targetUserId,
                    requesting_user_id = requestingUserId,
                    can_requesting_user_see_all_orgunits = canRequestingUserSeeAllOrgUnits
                });
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.Query<string>("sp_GetUserVisibleOrgUnitsTitles", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static List<Guid> GetUserAssignedOrgUnits(int user_id)
        {
            DynamicParameters parameters = new
                DynamicParameters(new { user_id = user_id });
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                // This is a parameterised text query rather than a procedure. Dapper maps the
                // first column of each row from the function to a Guid.
                return connection.Query<Guid>("SELECT * FROM dbo.fn_GetUserOrganisationUnits(@user_id)", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.Text).ToList();
            }
        }

        public static List<OrgUnitPosition> GetUserAssignedOrgUnitsPositions(int user_id)
        {
            DynamicParameters parameters = new
                DynamicParameters(new { user_id = user_id });
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                // Columns are matched to OrgUnitPosition members by name, so renaming either side
                // silently leaves members unset.
                return connection.Query<OrgUnitPosition>("sp_GetUserAssignedOrgUnits", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
