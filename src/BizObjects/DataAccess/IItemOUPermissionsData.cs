/*
 * Declares creating and removing temporary versions of an item's organisational-unit permissions,
 * with the outcome as a Result or bool.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IItemOUPermissionsData
    {
        Result<ItemOUPermissions> CreateOUPermissionsTempVersion(ItemOUPermissions itemOUPermissions);

        bool RemoveOUPermissionsTempVersion(Guid id, int version);
    }
}
