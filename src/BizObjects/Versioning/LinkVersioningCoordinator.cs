/*
 * Saves an edited link as temporary versions of its item row, link row and OU permissions, then
 * commits them together. SaveVersion builds the three version entities around one shared commit
 * manager, runs them in that order, stops at the first failure, and gathers each entity's commit
 * info. CommitVersion runs under the link's Id only when at least one entity reported a change.
 * countAllTrainingTitlesForStatus is accepted but not read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Utils;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public class LinkVersioningCoordinator : IVersioningCoordinator<LinkModel>
    {
        private readonly ILinkData _linkDal;
        private readonly IItemData _itemDal;
        private readonly IItemOUPermissionsData _itemOuPermissionsDal;
        private readonly VersionCommitManager _commitManager;
        /// <summary>
        /// Created once in the constructor and appended to on each SaveVersion call; it is never
        /// cleared here.
        /// </summary>
        private List<VersionCommitInfo> _commitInfo;
        private List<IVersionEntity> _versionEntities;

        public LinkVersioningCoordinator(ILinkData linkDal, IItemData itemDal,
            IItemOUPermissionsData itemOuPermissionsDal, VersionCommitManager commitManager)
        {
            _linkDal = linkDal;
            _itemDal = itemDal;
            _itemOuPermissionsDal = itemOuPermissionsDal;
            _commitManager = commitManager;
            _commitInfo = new List<VersionCommitInfo>();
        }

        public Core.Result<bool> SaveVersion(LinkModel originalModel, LinkModel modifiedModel, Guid mandatorId, int currentUserId, bool countAllTrainingTitlesForStatus = false)
        {
            // Fails before any entity is built or any temp version is written.
            if (!modifiedModel.Id.HasValue || modifiedModel.Id.Value == Guid.Empty)
                return Core.Result.Fail(false, "modifiedModel must have a valid Id");

            // The item entity receives the link model as its item model. When originalModel is
            // null, null is passed as the original permission map.
            _versionEntities = new List<IVersionEntity>()
            {
                new ItemVersionEntity(_itemDal, _commitManager, originalModel, modifiedModel, mandatorId, currentUserId),
                new LinkVersionEntity(_linkDal, _commitManager, originalModel, modifiedModel, mandatorId),
                new ItemOUPermissionsVersionEntity(_itemOuPermissionsDal, _commitManager, modifiedModel.Id.Value,
                    originalModel?.Authorization.OrganisationUnitsPermissions, modifiedModel.Authorization.OrganisationUnitsPermissions),
            };

            bool modified = false;
            foreach (var entity in _versionEntities)
            {
                var result = entity.SaveVersionIfModified();
                // Exceptions thrown by an entity pass straight through; only Fail results are
                // logged and turned into a message naming the entity's table.
                if (result.Failure)
                {
                    Log.Error(result.Error);
                    return Core.Result.Fail(false, $"Failed to save {entity.CommitInfo.TableName} version");
                }

                _commitInfo.Add(entity.CommitInfo);
                // For example, entity results true, false, false still give modified = true and
                // lead to a commit.
                modified |= result.Value;
            }

            // Commit all versions
            if (modified)
            {
                // The commit infos of all three entities are passed, including those that reported
                // no change.
                var result = _commitManager.CommitVersion(modifiedModel.Id.Value, _commitInfo);
                if (result.Failure)
                {
                    return Core.Result.Fail(false, result.Error);
                }
            }

            return Core.Result.Ok(modified);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(LinkVersioningCoordinator));
    }
}
