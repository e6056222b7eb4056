/*
 * Decides whether a target group's organisational-unit permission map has changed and, if so,
 * writes it as a temporary version through the data layer. The constructor turns both
 * Guid-to-Right maps into Guid-to-int maps and builds the commit info for the relation table,
 * keyed by the target group's versioning ID. SaveVersionIfModified compares the two maps and
 * creates the temp version. It then registers an undo with the shared commit manager, so that a
 * later failed commit can delete the temp version. If creating the temp version fails, it makes
 * the manager roll back every undo registered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.Enums;
using WELRODOR.Utils;
using COL = Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Versioning.TargetGroups
{
    [ComVisible(true)]
    public class TargetGroupOUPermissionsVersionEntity : IVersionEntity
    {
        private readonly ITargetGroupData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        /// <summary>
        /// Null when the caller passes no original map; the save then happens only if the modified
        /// map is non-empty and the two maps compare unequal.
        /// </summary>
        private readonly Dictionary<Guid, int> _originalPermissions;
        private readonly Dictionary<Guid, int> _modifiedPermissions;

        private readonly Guid _targetGroupVersioningId;

        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

        public TargetGroupOUPermissionsVersionEntity(
            ITargetGroupData dataAccess,
            VersionCommitManager commitManager,
            Guid targetGroupVersioningId,
            Dictionary<Guid, Right> originalPermissions,
            Dictionary<Guid, Right> modifiedPermissions)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _targetGroupVersioningId = targetGroupVersioningId;
            // Right values are kept as their integer codes, so the maps are compared and sent to
            // the data layer as plain ints; the null-conditional keeps a missing original map null
            // rather than empty.
            _originalPermissions = originalPermissions?.ToDictionary(item => item.Key, item => (int)item.Value);
            _modifiedPermissions = modifiedPermissions.ToDictionary(item => item.Key, item => (int)item.Value);

            _commitInfo = new VersionCommitInfo(
                TableConstants.TargetGroupsOUPermissions,
                "targetGroupVersioning_id",
                isRelationTable: true,
                hasRelations: _modifiedPermissions.Count > 0);
        }

        #region IVersionEntity Members

        public Result<bool> SaveVersionIfModified()
        {
            Result<COL.TargetGroupOUPermission> tempVersionResult;

            if (_targetGroupVersioningId == Guid.Empty)
            {
                throw new Exception("Guid.Empty is not a valid ID (versioning ID) for a target group.");
            }

            // Refreshed at save time because the coordinator passes this commit info on to
            // CommitVersion; an empty modified map marks the table as having no rows for this
            // target group.
            _commitInfo.HasRelations = _modifiedPermissions.Count > 0;

            var listContentChanged = !ValueEquality.AreDictionariesEqual(_originalPermissions, _modifiedPermissions);
            // Example: original null and modified empty skips the save; original null with one
            // entry, or original {a:1} against modified {a:2}, saves when the maps compare
            // unequal.
            if ((_originalPermissions != null || _modifiedPermissions.Count != 0) && listContentChanged)
            {
                tempVersionResult = CreateTempVersion();

                if (tempVersionResult.Failure)
                {
                    // Undoes every temp version registered on this manager so far, including ones
                    // written by entities that ran earlier, not only this one.
                    _commitManager.Rollback();

                    return Result.Fail(false, tempVersionResult.Error);
                }


                _commitInfo.HasTempVersions = true;
                // The lambda captures the created result, so a later Rollback removes exactly that
                // row by its versioning ID and version number.
                _commitManager.AddRollback(_commitInfo.TableName, () => RemoveTempVersion(tempVersionResult.Value));

                return Result.Ok(true);
            }

            return Result.Ok(false);
        }

        private Result<COL.TargetGroupOUPermission> CreateTempVersion()
        {
            return _dataAccess.CreateOUPermissionsTempVersion(new COL.TargetGroupOUPermission()
            {
                TargetGroupVersioningId = _targetGroupVersioningId,
                Permissions = _modifiedPermissions
            });
        }

        private bool RemoveTempVersion(COL.TargetGroupOUPermission targetGroupOUPermission)
        {
            return _dataAccess.RemoveOUPermissionsTempVersion(targetGroupOUPermission.TargetGroupVersioningId, targetGroupOUPermission.Version);
        }

        #endregion
    }
}
