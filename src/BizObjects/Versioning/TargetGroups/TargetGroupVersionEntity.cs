using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Versioning.TargetGroups
{
    /// <summary>
    /// Versions the target group row. A version is created when there is no original or when the
    /// mapped DTOs differ. The id of the created row is kept for the coordinator.
    /// </summary>
    [ComVisible(true)]
    public class TargetGroupVersionEntity : IVersionEntity
    {
        private readonly ITargetGroupData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly TargetGroupModel _originalModel;
        private readonly TargetGroupModel _modifiedModel;
        private readonly Guid _mandatorId;
        private readonly int _currentUserId;
        private readonly VersionCommitInfo _commitInfo;
        /// <summary>
        /// Stays null unless a temp version was created successfully.
        /// </summary>
        private int? _generatedId;


        /// <summary>
        /// Returns the commit info for the object's table.
        /// </summary>
        public VersionCommitInfo CommitInfo => _commitInfo;

        /// <summary>
        /// If the Modified Model is new, the new id is returned.
        /// </summary>
        public int? GeneratedId => _generatedId;

        public TargetGroupVersionEntity(ITargetGroupData dataAccess,
            VersionCommitManager commitManager,
            TargetGroupModel originalModel,
            TargetGroupModel modifiedModel,
            Guid mandatorId,
            int currentUserId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;
            _currentUserId = currentUserId;

            // Keyed by versioning_id, the same VersioningId the rollback uses to remove the temp
            // version.
            _commitInfo = new VersionCommitInfo(
                TableConstants.TargetGroup,
                "versioning_id",
                false,
                false,
                false
            );
        }

        /// <summary>
        /// Checks if the original model is new or modified and creates a new version. If a new version is not needed, does nothing. Errors if version is required but was not completed.
        /// </summary>
        /// <returns>True if version is saved, false if modifications do not need a new version. Result is failed if version saved failed.</returns>
        public Result<bool> SaveVersionIfModified()
        {
            // new target groups should have a new VersioningId
            if (_modifiedModel.VersioningId == null || (_modifiedModel.VersioningId == Guid.Empty))
                throw new Exception("Unable to create a new version for a target group which has an invalid VersioningId.");

            
            var originalIsNew = _originalModel == null;

            // map modified again to compare with original. If they are the same then no new version. Not the same? create new version.
            var mappedModifiedResult = MapModifiedModelToDto();
            // A failure to map the modified model throws, but a failure to map the original below
            // returns a failed result.
            if (mappedModifiedResult.Failure)
                throw new Exception("Failed to map modified model.");

            var mappedModified = mappedModifiedResult.Value;

            TargetGroup mappedOriginal = null;

            if (!originalIsNew)
            {
                var mappedOriginalResult = MapOriginalModelToDto();
                if (mappedOriginalResult.Failure)
                    return Result.Fail(false, "Failed to map original model.");
                mappedOriginal = mappedOriginalResult.Value;
            }

            var versionCreated = false;
            // Short-circuits, so the comparer is never called with a null original.
            if (originalIsNew || !IsModfiedEqualToOriginal(mappedModified, mappedOriginal))
            {
                var createVersionResult = CreateVersion(mappedModified);
                if (createVersionResult.Failure)
                    return Result.Fail(false, "Failed to save version");

                versionCreated = true;
            }

            return Result.Ok(versionCreated);
        }

        private Result<TargetGroup> CreateVersion(TargetGroup mappedModified)
        {
            // create a new temp version
            var createVersionResult = _dataAccess.CreateTempVersion(mappedModified);
            if (createVersionResult.Failure)
            {
                _commitManager.Rollback();
            }
            else
            {
                // Taken from the created row, since a new group's Id is assigned by the data
                // layer.
                _generatedId = createVersionResult.Value.Id;
                _commitManager.AddRollback(_commitInfo.TableName,
                    () =>
                        RemoveTempVersion(createVersionResult)
                );
            }

            return createVersionResult;
        }

        private Result<TargetGroup> MapOriginalModelToDto()
        {
            // Both models are mapped with the same mandator and user, so those values cannot cause
            // a difference on their own.
            return TargetGroupMapper.MapViewToDto(_originalModel, _mandatorId, _currentUserId);
        }

        private Result<TargetGroup> MapModifiedModelToDto()
        {
            return TargetGroupMapper.MapViewToDto(_modifiedModel, _mandatorId, _currentUserId);
        }

        private static bool IsModfiedEqualToOriginal(
            TargetGroup mappedModified,
            TargetGroup mappedOriginal)
        {
            return TargetGroupComparer.DataComparer.Equals(mappedOriginal, mappedModified);
        }
        
        private bool RemoveTempVersion(Result<TargetGroup> createVersionResult)
        {
            return _dataAccess.RemoveTempVersion(createVersionResult.Value.VersioningId.Value,
                createVersionResult.Value.Version);
        }
    }
}
