/*
 * Saves one qualification edit as four versioned pieces: general object data, the qualification
 * record, its assigned item ids and its target groups. SaveVersion builds one version entity per
 * piece against the shared VersionCommitManager and runs each entity's SaveVersionIfModified in
 * that order, gathering their commit info. CommitVersion is called with the qualification id and
 * the gathered commit info only when at least one entity reported a new version. The first entity
 * that fails ends the run with a logged error and no commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;

namespace Veldabex.BizObjects.Versioning.Qualifications
{
    [ComVisible(true)]
    public class QualificationsVersioningCoordinator : IVersioningCoordinator<QualificationModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QualificationsVersioningCoordinator));

        private readonly IQualificationData _qualificationDal;
        private readonly IObjectData _objectDal;
        private readonly VersionCommitManager _commitManager;
        private List<VersionCommitInfo> _commitInfo;
        private List<IVersionEntity> _versionEntities;

        public QualificationsVersioningCoordinator(
            IQualificationData qualificationDal,
            IObjectData objectDal,
            VersionCommitManager commitManager)
        {
            _qualificationDal = qualificationDal;
            _objectDal = objectDal;
            _commitManager = commitManager;
            _commitInfo = new List<VersionCommitInfo>();
        }

        public Result<bool> SaveVersion(
            QualificationModel originalModel,
            QualificationModel modifiedModel,
            Guid mandatorId,
            int currentUserId,
            bool newVersion = false)
        {
            // Returned as a failed Result, so no entity is built and nothing is written. The
            // entities themselves would throw on the same empty id.
            if (modifiedModel.Id == null || modifiedModel.Id == Guid.Empty)
                return Result.Fail(false, "modifiedModel must have a valid Id");

            // Run order follows this list, and every entity shares one commit manager. A failure
            // inside a later entity therefore calls Rollback on the same manager that holds the
            // earlier entities' removals. A null originalModel yields null original lists, and
            // ItemsAssigned is reduced to its keys.
            var versionEntities = new List<IVersionEntity>
            {
                // general object versioning
                new ObjectVersionEntity(_objectDal, _commitManager, originalModel, modifiedModel, mandatorId,
                    currentUserId),

                // normal versioning
                new QualificationVersionEntity(_qualificationDal, _commitManager, originalModel, modifiedModel),

                // assigned item versioning
                new QualificationItemsVersionEntity(
                    _qualificationDal,
                    _commitManager,
                    modifiedModel.Id.Value,
                    originalModel?.ItemsAssigned.Select(pair => pair.Key).ToList(),
                    modifiedModel.ItemsAssigned.Select(pair => pair.Key).ToList()),

                // assigned identity object target groups
                new QualificationTargetGroupsVersionEntity(
                    _qualificationDal,
                    _commitManager,
                    modifiedModel.Id.Value,
                    originalModel?.AssignedTargetGroups,
                    modifiedModel.AssignedTargetGroups)
            };

            var newVersionCreated = false;
            foreach (var versionEntity in versionEntities)
            {
                var saveVersionResult = versionEntity.SaveVersionIfModified();
                // Stops at the first failure, so later entities never run and no commit happens.
                // The entity's own error goes to the log, while the caller gets only the table
                // name.
                if (saveVersionResult.Failure)
                {
                    Log.Error(saveVersionResult.Error);
                    return Result.Fail(false,
                        $"Failed to save {versionEntity.CommitInfo.TableName} version");
                }

                // Added even when the entity wrote nothing, so the commit receives entries for
                // every piece that ran.
                _commitInfo.Add(versionEntity.CommitInfo);
                // Example: object entity false, qualification entity true and both list entities
                // false give true, and the commit runs.
                newVersionCreated |= saveVersionResult.Value;
            }

            if (newVersionCreated)
            {
                // The commit is keyed by the qualification id, and its error is passed back
                // unchanged.
                var commitResult = _commitManager.CommitVersion(modifiedModel.Id.Value, _commitInfo);
                if (commitResult.Failure)
                    return Result.Fail(false, commitResult.Error);
            }

            return Result.Ok(newVersionCreated);
        }

    }
}
