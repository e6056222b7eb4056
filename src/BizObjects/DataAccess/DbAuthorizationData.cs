/*
 * Creates and removes temporary versions of an item's org unit permissions through the shared
 * DbVersionData helpers. The remove method matches the id against item_id in
 * tblItemsOUPermissions.
 */
using System;
using System.Runtime.InteropServices;
using Dapper;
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
        public Result<ItemOUPermissions> CreateOUPermissionsTempVersion(ItemOUPermissions itemOUPermissions)
        {
            // Unlike the module and theme calls, no current version is passed (null). The
            // permission pairs are converted to a key/value table sent as dbo.typeGuidIntPairs,
            // and the callback writes the version into itemOUPermissions.Version.
            return DbVersionData.CreateTempVersion("sp_CreateItemOUPermissionsTempVersion", new
            {
                item_id = itemOUPermissions.ItemId,
                ou_rights = itemOUPermissions.Permissions.ConvertPairsToDataTable("key", "value").AsTableValuedParameter("dbo.typeGuidIntPairs")
            }, null, itemOUPermissions, version => itemOUPermissions.Version = version);
        }

        public bool RemoveOUPermissionsTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, "tblItemsOUPermissions", "item_id").Success;
        }
    }
}
