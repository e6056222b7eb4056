/*
 * Declares two create/remove pairs of temporary versions: one for a target group and one for its
 * organisational-unit permissions.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface ITargetGroupData
    {
        Result<TargetGroup> CreateTempVersion(TargetGroup targetGroup);

        bool RemoveTempVersion(Guid id, int version);

        Result<TargetGroupOUPermission> CreateOUPermissionsTempVersion(TargetGroupOUPermission targetGroupOUPermissions);

        bool RemoveOUPermissionsTempVersion(Guid id, int version);
    }
}
