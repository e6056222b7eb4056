/*
 * Versions the list of items assigned to one module. SaveVersionIfModified compares the original
 * and modified lists. When they differ, it either queues a rollback for a list that has been
 * emptied, or CreateVersion writes each modified item as a temp version through the data access.
 * Every removal hook is registered on the shared VersionCommitManager under the module-items table
 * name. A failed write calls that manager's Rollback. CommitInfo exposes the table, the key column
 * and the flags that a caller passes on to the commit step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using WELRODOR.Utils;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning.Modules
{
    [ComVisible(true)]
    public class ModuleItemsVersionEntity : IVersionEntity
    {
        private readonly IModuleData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private Guid _moduleId;
        private readonly List<ModuleItem> _originaAssignedItems;
        private readonly List<ModuleItem> _modifiedAssignedItems;
        private readonly VersionCommitInfo _commitInfo;

        public ModuleItemsVersionEntity(
            IModuleData dataAccess,
            VersionCommitManager commitManager,
            Guid moduleId,
            List<ModuleItem> originaAssignedItems,
            List<ModuleItem> modifiedAssignedItems)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;

            _moduleId = moduleId;
            _originaAssignedItems = originaAssignedItems;
            _modifiedAssignedItems = modifiedAssignedItems;

            // Keyed by module_id on the module-items table. HasRelations is recomputed from the
            // modified count on every save, so it reflects the list as it is at save time.
            _commitInfo = new VersionCommitInfo(
                TableConstants.ModuleItems,
                "module_id",
                true,
                modifiedAssignedItems.Count > 0,
                false
            );
        }

        public VersionCommitInfo CommitInfo => _commitInfo;

        public Result<bool> SaveVersionIfModified()
        {
            if (_moduleId == Guid.Empty)
                throw new Exception("module ID  must have a valid Id");

            if (_modifiedAssignedItems == null)
                throw new Exception("Modified assigned items cannot be null");

            _commitInfo.HasRelations = _modifiedAssignedItems.Count > 0;

            var wasModified = !ValueEquality.AreListsEqual(_originaAssignedItems, _modifiedAssignedItems, true);

            var newVersionCreated = false;
            // A version is considered only when the lists differ and at least one side holds
            // something. A null original with an empty modified list never creates one. Example:
            // original [A] and modified [] take the removal branch, while original null and
            // modified [A] go to CreateVersion.
            if ((_originaAssignedItems != null || _modifiedAssignedItems.Count != 0) && wasModified)
            {

                // to be deleted
                if (_originaAssignedItems != null && _originaAssignedItems.Count > 0 && _modifiedAssignedItems.Count == 0)
                {
                    _commitInfo.HasTempVersions = true;
                    // No rows are written here; only a removal is queued. It targets the version
                    // one above the first original item's version, so items at version 3 give a
                    // removal of version 4.
                    _commitManager.AddRollback(_commitInfo.TableName,
                        () =>
                            _dataAccess.RemoveAssignedItemsTempVersion(_moduleId,
                                _originaAssignedItems.FirstOrDefault().Version + 1)
                    );
                }
                else
                {
                    var createVersionResult = CreateVersion();
                    if (createVersionResult.Failure)
                        return Result.Fail(false, "Failed to save module item version");
                }

                // Both branches report true, so callers see a new version for an emptied list as
                // well.
                newVersionCreated = true;
            }

            return Result.Ok(newVersionCreated);
        }

        private Result<bool> CreateVersion()
        {
            var createdTempVersion = false;
            var newVersion = -1;
            foreach (var updateModel in _modifiedAssignedItems)
            {
                // create a new temp version
                updateModel.Version = newVersion;
                var createVersionResult = _dataAccess.CreateAssignedItemsTempVersion(updateModel);
                if (createVersionResult.Failure)
                {
                    // Rollback is called on the shared commit manager before failure is reported.
                    // Items already written are covered by the removal registered after the first
                    // success.
                    _commitManager.Rollback();
                    return Result.Fail(false, "Failed to save module item version");
                }
                
                // The removal is registered once, after the first successful write, because all
                // items carry that same version and one removal by module id and version addresses
                // them all.
                if (!createdTempVersion)
                {
                    _commitInfo.HasTempVersions = true;
                    _commitManager.AddRollback(_commitInfo.TableName,
                        () =>
                            _dataAccess.RemoveAssignedItemsTempVersion(_moduleId, createVersionResult.Value.Version)
                    );

                    createdTempVersion = true;
                    newVersion = createVersionResult.Value.Version;
                }
            }

            return Result.Ok(true);
        }
    }
}
