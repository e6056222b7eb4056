using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Temporary versions of the organisation unit permissions of an item (table tblItemsOUPermissions).
    /// </summary>
    [ComVisible(true)]
    public class DbAuthorizationData : IItemOUPermissionsData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbAuthorizationData));

        public Result<ItemOUPermissions> CreateOUPermissionsTempVersion(ItemOUPermissions itemOUPermissions)
        {
            const string sp = "sp_CreateItemOUPermissionsTempVersion";
            var param = new DynamicParameters(new
            {
                item_id = itemOUPermissions.ItemId,
                ou_rights = itemOUPermissions.Permissions.ConvertPairsToDataTable("key", "value").AsTableValuedParameter("dbo.typeGuidIntPairs")
            });
            param.Add("@version", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (var connection = Database.CreateConnection())
            {
                try
                {
                    connection.Execute(sp, param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in CreateOUPermissionsTempVersion: " + ex);
                    return Result.Fail<ItemOUPermissions>($"SqlException occurred calling {sp}, check the log for details.");
                }
            }

            itemOUPermissions.Version = param.Get<int>("@version");
            return Result.Ok(itemOUPermissions);
        }

        public bool RemoveOUPermissionsTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, "tblItemsOUPermissions", "item_id").Success;
        }
    }
}
