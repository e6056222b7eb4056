/*
 * Declares creating a temporary version of an object for a user id, and removing one.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IObjectData
    {
        Result<Core.DTO.Object> CreateTempVersion(Core.DTO.Object obj, int currentUserId);

        bool RemoveTempVersion(Guid id, int version);
    }
}
