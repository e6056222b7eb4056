/*
 * Versions the organisation-unit permissions of an item. The constructor turns both permission
 * maps into dictionaries from unit id to int, and SaveVersionIfModified writes a temporary
 * permissions version only when the modified map differs from the original. A written version sets
 * HasTempVersions on the commit info and registers a rollback with the shared commit manager. A
 * failed write calls Rollback on the manager at once and returns the data-layer error.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Utils;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public class ItemOUPermissionsVersionEntity : IVersionEntity
    {
        private readonly IItemOUPermissionsData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly Dictionary<Guid, int> _originalPermissions;
        private readonly Dictionary<Guid, int> _modifiedPermissions;
        private readonly Guid _itemId;
        private VersionCommitInfo _commitInfo;

        public ItemOUPermissionsVersionEntity(IItemOUPermissionsData dataAccess, VersionCommitManager commitManager, Guid itemId,
            Dictionary<Guid, Right> originalPermissions, Dictionary<Guid, Right> modifiedPermissions)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _itemId = itemId;
            // The original map may be null, for example for a new item, and then stays null. The
            // modified map must not be null, because ToDictionary throws on a null source. Right
            // values are stored as their int values.
            _originalPermissions = originalPermissions?.ToDictionary(item => item.Key, item => (int)item.Value);
            _modifiedPermissions = modifiedPermissions.ToDictionary(item => item.Key, item => (int)item.Value);
            _commitInfo = new VersionCommitInfo("tblItemsOUPermissions", "item_id", true,
                _modifiedPermissions.Count > 0, false);
        }
        public VersionCommitInfo CommitInfo => _commitInfo;

        public Result<bool> SaveVersionIfModified()
        {
            if (_itemId == Guid.Empty)
                throw new Exception("item must have a valid Id");

            // Recomputed from the same count the constructor used.
            _commitInfo.HasRelations = _modifiedPermissions.Count > 0;

            var equals = WELRODOR.Utils.ValueEquality.AreDictionariesEqual(_originalPermissions, _modifiedPermissions);
            // A null original with an empty modified map is skipped without a write. For example,
            // a null original and a modified map {unit: Right} creates a version, while maps that
            // AreDictionariesEqual reports as equal do not.
            if ((_originalPermissions != null || _modifiedPermissions.Count != 0) && !equals)
            {
                Result<Core.DTO.ItemOUPermissions> permissionsResult = _dataAccess.CreateOUPermissionsTempVersion(
                    new Core.DTO.ItemOUPermissions() { ItemId = _itemId,
                    Permissions = _modifiedPermissions});
                if (permissionsResult.Failure)
                {
                    _commitManager.Rollback();
                    return Result.Fail(false, permissionsResult.Error);
                }

                // Set only after a successful write; otherwise it keeps its constructor value.
                _commitInfo.HasTempVersions = true;
                _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveOUPermissionsTempVersion(permissionsResult.Value.ItemId, permissionsResult.Value.Version));
                return Result.Ok(true);
            }

            return Result.Ok(false);
        }
    }
}
