/*
 * Versions an object row. The modified and original object models are mapped to DTOs with the
 * mandator id and compared with ObjectComparer.DataComparer. When the object is new or differs, a
 * temp version tagged with the current user id is written. Success registers a rollback with the
 * shared commit manager under the table name, while a failed write calls Rollback on the manager
 * immediately. The returned flag tells the caller whether the object contributed a change to
 * commit.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public class ObjectVersionEntity : IVersionEntity
    {
        private readonly IObjectData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly ObjectModel _originalModel;
        private readonly ObjectModel _modifiedModel;
        private readonly Guid _mandatorId;
        private readonly int _currentUserId;
        private VersionCommitInfo _commitInfo;

        public ObjectVersionEntity(IObjectData dataAccess, VersionCommitManager commitManager, ObjectModel originalModel, ObjectModel modifiedModel, Guid mandatorId, int userId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;
            _currentUserId = userId;
            _commitInfo = new VersionCommitInfo("tblObjects", "id", false, false, false);
        }

        public VersionCommitInfo CommitInfo => _commitInfo;

        public Core.Result<bool> SaveVersionIfModified()
        {
            if (!_modifiedModel.Id.HasValue || _modifiedModel.Id.Value == Guid.Empty)
                throw new Exception("modifiedModel must have a valid Id");

            // A null original or one without an Id counts as new, and originalObject then stays
            // null for the comparison.
            bool isNew = _originalModel == null || !_originalModel.Id.HasValue;

            var modifiedModelResult = ObjectMapper.MapViewToDto(_modifiedModel, _mandatorId);
            if (modifiedModelResult.Failure)
                throw new Exception($"Failed to map modified Object model.");

            var modifiedObject = modifiedModelResult.Value;
            Core.DTO.Object originalObject = null;

            if (!isNew)
            {
                var originalModelResult = ObjectMapper.MapViewToDto(_originalModel, _mandatorId);
                if (originalModelResult.Failure)
                    throw new Exception($"Failed to map original Object model.");

                originalObject = originalModelResult.Value;
            }

            var modified = !ObjectComparer.DataComparer.Equals(originalObject, modifiedObject);

            if (isNew || modified)
            {
                var objectVersionResult = _dataAccess.CreateTempVersion(modifiedObject, _currentUserId);
                if (objectVersionResult.Failure)
                {
                    // The shared manager also holds rollbacks registered by entities that ran
                    // earlier in the same save.
                    _commitManager.Rollback();
                    return Core.Result.Fail(false, objectVersionResult.Error);
                }

                // The lambda captures the returned Id and Version so the rollback targets this
                // temp version.
                _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(objectVersionResult.Value.Id, objectVersionResult.Value.Version));
            }

            // Reached only without a write failure, so true means a temp version was written.
            return Core.Result.Ok(isNew || modified);
        }
    }
}
