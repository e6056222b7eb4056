/*
 * Reads item permissions, a training title's global right and recertification gauge data through
 * three stored procedures and shapes each result for callers. Two methods use Dapper over a
 * connection from Database; the third builds SqlParameter lists for DbAccess and takes the first
 * returned row. Each method opens and disposes its own connection, and no state is shared between
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using Veldabex.DataAccess;
using static Veldabex.Core.Result;
using Veldabex.Core.Enums;
using WELRODOR.Utils;
using Veldabex.Core;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : IItemData
    {
        /// <summary>
        /// Maps each organisation unit id to its Right. Returns a failure when the procedure's
        /// return value is 1, otherwise the map, which may be empty.
        /// </summary>
        public static Result<Dictionary<Guid, Right>> GetAssignedItemOrganisationUnitsPermissions(Guid itemId, int? version = null, Guid? mandatorId = null)
        {
            var parameters = new DynamicParameters(new
            {
                itemId = itemId,
                version = version,
                mandatorId = mandatorId
            });
            // The return value can be read only after Query has buffered every row, because it is
            // filled in once the result set is consumed.
            parameters.Add("returnValue", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);
            using var con = Database.CreateConnection();
            con.Open();
            // ToDictionary throws if the procedure yields the same organisation unit twice.
            Dictionary<Guid, Right> results = con
                .Query("sp_GetAssignedItemOrganisationUnitsPermissions", parameters,
                    commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToDictionary(
                    key => (Guid)CommonHelper.GetGuid(key.organisationUnit_id),
                    val => (Right)(int)val.permission);
            //
            //  Return value is acquired from item version
            //
            if (parameters.Get<int>("@returnValue") == 1)
            {
                return Fail<Dictionary<Guid, Right>>(string.Format("No version info available for item {0} in version {1}", itemId, version));
            }

            return Ok(results);
        }

        public static DataRow GetCurrentTrainingTitleGlobalRight(Guid itemId, AppUser appUser, Guid? itemMandatorId = null)
        {
            // The multi-mandator flag is sent as 1 or 0.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@itemId", itemId),
                new SqlParameter("@multiMandator", Convert.ToInt32(appUser.Mandator.TrainingsMultiMandator ? 1 : 0)),
                new SqlParameter("@userMandatorId", appUser.Mandator.Id)
            };

            // The item mandator parameter is sent only when a value is given.
            if (itemMandatorId.HasValue)
            {
                parameters.Add(new SqlParameter("@itemMandatorId", itemMandatorId));
            }

            using var da = new DbAccess();
            var ds = da.GetDataSetRows("sp_GetCurrentTrainingTitleGlobalRight", parameters);
            // Returns null when there is no dataset, no table or no row in the first table.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0];
            }
            return null;
        }

        public static List<(int, int)> GetRecertififcationDataForGauge(int userId)
        {
            AppUser appUser = AppUser.Get(userId, false);
            List<CertificationType> allowedCertificationTypesForMandator = BizObjects.BOExpiredItems.GetAllowedCertificationTypesForMandator(appUser.MandantId);
            // The mandator's allowed certification types go as a table-valued parameter with a
            // single "value" column.
            var parameters = new DynamicParameters(new
            {
                userId = userId,
                mandatorId = appUser.MandantId,
                certificationType = 6,
                typeIntList = allowedCertificationTypesForMandator.Cast<int>().ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList")
            });
            using var conn = Database.CreateConnection();
            conn.Open();
            // Each row becomes an (expirationState, count) pair, in the order the procedure
            // returns them.
            return conn.Query("sp_GetRecertificationDataForGauge", parameters, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).Select<dynamic, (int, int)>(x => (x.expirationState, x.count)).ToList();
        }
    }
}
