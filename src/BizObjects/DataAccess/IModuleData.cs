/*
 * Declares module data access: reading a module for a user, optionally at a version, and two
 * create/remove pairs of temporary versions, one for the module and one for its assigned items.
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
    public interface IModuleData
    {
        Module GetModule(Guid id, IAppUser appUser, int? version);

        Result<Module> CreateTempVersion(Module module);

        bool RemoveTempVersion(Guid id, int version);

        Result<ModuleItem> CreateAssignedItemsTempVersion(ModuleItem moduleItem);

        bool RemoveAssignedItemsTempVersion(Guid id, int version);
    }
}
