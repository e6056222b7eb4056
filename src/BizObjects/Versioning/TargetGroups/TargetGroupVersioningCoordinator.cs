/*
 * Saves a target group edit as two versioned pieces, the target group record and its
 * organisation-unit permissions, which share one VersionCommitManager. SaveVersion runs the two
 * entities in that order and records the id belonging to the target group record. It gathers each
 * entity's commit info and commits under the VersioningId only when a piece reported a new
 * version. GeneratedId is filled during SaveVersion, so it is null until that call has run past
 * the first entity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.Core;

namespace Veldabex.BizObjects.Versioning.TargetGroups
{
    [ComVisible(true)]
    public class TargetGroupVersioningCoordinator : IVersioningCoordinator<TargetGroupModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TargetGroupVersioningCoordinator));

        private readonly ITargetGroupData _targetGroupDal;
        private readonly VersionCommitManager _commitManager;
        private List<VersionCommitInfo> _commitInfo;
        private int? _generatedId;

        /// <summary>
        /// Provides the generated Id after SaveVersion is called. 
        /// If id was not created, returns the provided model's Id.
        /// </summary>
        public int? GeneratedId => _generatedId;


        public TargetGroupVersioningCoordinator(
            ITargetGroupData targetGroupDal,
            VersionCommitManager commitManager)
        {
            _targetGroupDal = targetGroupDal;
            _commitManager = commitManager;
            _commitInfo = new List<VersionCommitInfo>();
        }

        /// <summary>
        /// Saves version of model if modified, otherwise does nothing.
        /// If model is new, creates an initial version.
        /// </summary>
        /// <returns>Returns if a version was made.</returns>
        public Result<bool> SaveVersion(
            TargetGroupModel originalModel,
            TargetGroupModel modifiedModel,
            Guid mandatorId,
            int currentUserId,
            bool countAllTrainingTitlesForStatus = false)
        {
            // VersioningId, not Id, is required here, because new target groups can lack an Id and
            // the commit is keyed by VersioningId. Failing here means nothing is built or written.
            if (modifiedModel.VersioningId == null || modifiedModel.VersioningId == Guid.Empty)
                return Result.Fail(false, "Modified model must have a valid Id (VersioningId)");

            // A null originalModel gives the permissions entity a null original list. The target
            // group entity runs first, so its id is available before the permissions entity runs.
            var versionEntities = new List<IVersionEntity>
            {
                // normal versioning
                new TargetGroupVersionEntity(_targetGroupDal, _commitManager, originalModel, modifiedModel,
                    mandatorId, currentUserId),

                // assigned organisation unit permissions versioning
                new TargetGroupOUPermissionsVersionEntity(
                    _targetGroupDal,
                    _commitManager,
                    modifiedModel.VersioningId.Value,
                    originalModel?.Authorization.OrganisationUnitsPermissions,
                    modifiedModel.Authorization.OrganisationUnitsPermissions)
            };

            var newVersionCreated = false;
            foreach (var versionEntity in versionEntities)
            {
                var saveVersionResult = versionEntity.SaveVersionIfModified();
                // The first failure logs the entity's error, returns the table name to the caller
                // and skips the commit.
                if (saveVersionResult.Failure)
                {
                    Log.Error(saveVersionResult.Error);
                    return Result.Fail(false,
                        $"Failed to save {versionEntity.CommitInfo.TableName} version.");
                }

                // An exact type check, so the id is taken only from the target group entity and
                // only after it saved successfully.
                if (versionEntity.GetType() == typeof(TargetGroupVersionEntity))
                {
                    SetGeneratedId(modifiedModel, versionEntity);
                }

                // Added even when the entity wrote nothing, so the commit gets entries for both
                // pieces.
                _commitInfo.Add(versionEntity.CommitInfo);
                newVersionCreated |= saveVersionResult.Value;
            }

            if (newVersionCreated)
            {
                // The commit runs only if either entity reported true, and its error is passed
                // back unchanged.
                var commitResult = _commitManager.CommitVersion(modifiedModel.VersioningId.Value, _commitInfo);
                if (commitResult.Failure)
                    return Result.Fail(false, commitResult.Error);
            }

            return Result.Ok(newVersionCreated);
        }

        /// <summary>
        /// The model's own Id is preferred; only a model without one falls back to the entity's id.
        /// Example: Id 7 gives 7. Id null with a new temp version of Id 42 gives 42. Id null with
        /// no version written gives null.
        /// </summary>
        private void SetGeneratedId(TargetGroupModel modifiedModel, IVersionEntity versionEntity)
        {
            // set generated Id in case the Id is needed afterwards
            _generatedId = modifiedModel.Id.HasValue
                ? modifiedModel.Id
                : ((TargetGroupVersionEntity) versionEntity).GeneratedId;
        }
    }
}
