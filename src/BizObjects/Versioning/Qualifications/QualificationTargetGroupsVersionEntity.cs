/*
 * Versions the list of target group ids attached to one qualification. SaveVersionIfModified
 * validates the id and the modified list, refreshes HasRelations and compares the original and
 * modified lists. When the lists differ and are not both empty, CreateVersion wraps the modified
 * ids in one model and writes it as a temp version. On success it flags temp versions and queues a
 * removal for that version on the shared VersionCommitManager. On failure it calls the manager's
 * Rollback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Versioning.Qualifications
{
    [ComVisible(true)]
    public class QualificationTargetGroupsVersionEntity : IVersionEntity
    {
        private readonly IQualificationData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private Guid _qualificationId;
        private readonly List<int> _originalTargetGroups;
        private readonly List<int> _modifiedTargetGroups;
        private readonly VersionCommitInfo _commitInfo;

        public QualificationTargetGroupsVersionEntity(
            IQualificationData dataAccess,
            VersionCommitManager commitManager,
            Guid qualificationId,
            List<int> originalTargetGroups,
            List<int> modifiedTargetGroups)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;

            _qualificationId = qualificationId;
            _originalTargetGroups = originalTargetGroups;
            _modifiedTargetGroups = modifiedTargetGroups;

            // Keyed by qualification_id on the qualification target-groups table. HasRelations is
            // recomputed from the modified count on each save.
            _commitInfo = new VersionCommitInfo(
                TableConstants.QualificationTargetGroups,
                "qualification_id",
                true,
                modifiedTargetGroups.Count > 0,
                false
            );
        }

        /// <summary>
        /// Returns the commit info for the object's table.
        /// </summary>
        public VersionCommitInfo CommitInfo => _commitInfo;

        /// <summary>
        /// Checks if the original model is new or modified and creates a new version. If a new version is not needed, does nothing. Errors if version is required but was not completed.
        /// </summary>
        /// <returns>True if version is saved, false if modifications do not need a new version. Result is failed if version saved failed.</returns>
        public Result<bool> SaveVersionIfModified()
        {
            // Throws rather than returning a failed Result. The qualification coordinator checks
            // the same id first and returns a failure, so this only fires for other callers.
            if (_qualificationId == Guid.Empty)
                throw new Exception("qualification ID  must have a valid Id");

            if (_modifiedTargetGroups == null)
                throw new Exception("Modified assigned items cannot be null");

            // Set before the comparison, so the flag follows the modified list even when no
            // version is written.
            _commitInfo.HasRelations = _modifiedTargetGroups.Count > 0;

            var wasModified = !ValueEquality.AreListsEqual(_originalTargetGroups, _modifiedTargetGroups, false);

            var newVersionCreated = false;
            // Example: original null and modified [] skips the write. Original [2] and modified
            // [2, 5] writes a version. Original [2] and modified [] writes a version holding an
            // empty list.
            if ((_originalTargetGroups != null || _modifiedTargetGroups.Count != 0) && wasModified)
            {
                var createVersionResult = CreateVersion();
                if (createVersionResult.Failure)
                    return Result.Fail(false, "Failed to save edu offer version");

                newVersionCreated = true;
            }

            return Result.Ok(newVersionCreated);
        }

        private Result<QualificationTargetGroups> CreateVersion()
        {
            // The whole modified list goes into one model, so one write and one returned version
            // cover every id.
            var updateModel = new QualificationTargetGroups
            {
                QualificationId = _qualificationId,
                TargetGroups = _modifiedTargetGroups
            };

            // create a new temp version
            var createVersionResult = _dataAccess.CreateTargetGroupsTempVersion(updateModel);
            if (createVersionResult.Failure)
            {
                // The failed result is still returned, so SaveVersionIfModified sees Failure after
                // Rollback has been called.
                _commitManager.Rollback();
            }
            else
            {
                _commitInfo.HasTempVersions = true;
                // The removal is bound to the version returned by this write, so it targets only
                // the temp version created here.
                _commitManager.AddRollback(_commitInfo.TableName,
                    () =>
                        _dataAccess.RemoveTargetGroupsTempVersion(_qualificationId, createVersionResult.Value.Version)
                );
            }

            return createVersionResult;
        }
    }
}
