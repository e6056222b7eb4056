/*
 * Declares external item access: reading one for an application user, optionally at a given
 * version, and creating or removing its temporary versions.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IExternalItemData
    {
        ExternalItem GetExternalItem(Guid id, IAppUser appUser, int? version);

        Result<ExternalItem> CreateTempVersion(ExternalItem externalItem);

        bool RemoveTempVersion(Guid id, int version);
    }
}
