/*
 * Declares link data access: reading a LinkModel for an application user by id, by id and version,
 * or without the permission check, and creating or removing temporary link versions.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Interfaces;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface ILinkData
    {
        LinkModel GetLink(Guid id, IAppUser appUser);

        LinkModel GetLink(Guid id, int version, IAppUser appUser);

        LinkModel GetLinkWithoutPermissionCheck(Guid id, IAppUser appUser);

        Result<Link> CreateTempVersion(Link link);

        bool RemoveTempVersion(Guid id, int version);
    }
}
