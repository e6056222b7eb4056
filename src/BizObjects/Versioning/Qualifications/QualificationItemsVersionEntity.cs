/*
 * Versions the list of item ids assigned to one qualification. SaveVersionIfModified validates the
 * id and the modified list, then compares the original and modified lists. Only when they differ
 * does it call CreateVersion, which sends the whole modified list to the data access in a single
 * temp-version write. A successful write marks the commit info as having temp versions and queues
 * a matching removal on the shared VersionCommitManager. A failed write calls that manager's
 * Rollback instead.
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
    public class QualificationItemsVersionEntity : IVersionEntity
    {
        private readonly IQualificationData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private Guid _qualificationId;
        private readonly List<Guid> _originaAssignedItems;
        private readonly List<Guid> _modifiedAssignedItems;
        private readonly VersionCommitInfo _commitInfo;

        public QualificationItemsVersionEntity(
            IQualificationData dataAccess,
            VersionCommitManager commitManager,
            Guid qualificationId,
            List<Guid> originaAssignedItems,
            List<Guid> modifiedAssignedItems)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;

            _qualificationId = qualificationId;
            _originaAssignedItems = originaAssignedItems;
            _modifiedAssignedItems = modifiedAssignedItems;

            // Keyed by qualification_id on the qualification-items table. HasRelations is
            // recomputed from the modified count on each save.
            _commitInfo = new VersionCommitInfo(
                TableConstants.QualificationItems,
                "qualification_id",
                true,
                modifiedAssignedItems.Count > 0,
                false
            );
        }

        public VersionCommitInfo CommitInfo => _commitInfo;

        public Result<bool> SaveVersionIfModified()
        {
            if (_qualificationId == Guid.Empty)
                throw new Exception("qualification ID  must have a valid Id");

            if (_modifiedAssignedItems == null)
                throw new Exception("Modified assigned items cannot be null");

            _commitInfo.HasRelations = _modifiedAssignedItems.Count > 0;

            // Equal lists leave newVersionCreated false, so the method returns Ok(false) without
            // touching the data access.
            var wasModified = !ValueEquality.AreListsEqual(_originaAssignedItems, _modifiedAssignedItems, false);

            var newVersionCreated = false;
            // Versioning is skipped when both sides hold nothing, for example an original of null
            // and an empty modified list. An emptied list, such as original [x] and modified [],
            // still calls CreateVersion with an empty list.
            if ((_originaAssignedItems != null || _modifiedAssignedItems.Count != 0) && wasModified)
            {
                var createVersionResult = CreateVersion();
                if (createVersionResult.Failure)
                    return Result.Fail(false, "Failed to save edu offer version");

                newVersionCreated = true;
            }

            return Result.Ok(newVersionCreated);
        }

        private Result<QualificationItems> CreateVersion()
        {
            // All ids go into one model, so a single write and a single returned version cover the
            // whole list.
            var updateModel = new QualificationItems
            {
                QualificationId = _qualificationId,
                AssignedItems = _modifiedAssignedItems
            };

            // create a new temp version
            var createVersionResult = _dataAccess.CreateAssignedItemsTempVersion(updateModel);
            if (createVersionResult.Failure)
            {
                // The failed result is still returned to SaveVersionIfModified, which sees Failure
                // and reports it after Rollback has been called.
                _commitManager.Rollback();
            }
            else
            {
                _commitInfo.HasTempVersions = true;
                // The removal uses the version number from this call's result, so it targets only
                // the temp version created here.
                _commitManager.AddRollback(_commitInfo.TableName,
                    () =>
                        _dataAccess.RemoveAssignedItemsTempVersion(_qualificationId,
                            createVersionResult.Value.Version)
                );
            }

            return createVersionResult;
        }
    }
}
