/*
 * Versions the link-specific part of an edited link. The modified model is mapped to a link DTO
 * with the mandator id and compared with LinkComparer.DataComparer against the mapped original. A
 * temp version is written through the link data layer when the link is new or differs. Success
 * registers a rollback with the shared commit manager; a failed write calls Rollback on the
 * manager immediately and returns Fail.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public class LinkVersionEntity : IVersionEntity
    {
        private readonly ILinkData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly LinkModel _originalModel;
        private readonly LinkModel _modifiedModel;
        private readonly Guid _mandatorId;
        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo => _commitInfo;

        public LinkVersionEntity(ILinkData dataAccess, VersionCommitManager commitManager, LinkModel originalModel, LinkModel modifiedModel, Guid mandatorId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;
            _commitInfo = new VersionCommitInfo("tblLinks", "id", false, false, false);
        }

        public Core.Result<bool> SaveVersionIfModified()
        {
            if (!_modifiedModel.Id.HasValue || _modifiedModel.Id.Value == Guid.Empty)
                throw new Exception("modifiedModel must have a valid Id");

            // Unlike the item, document and object entities, only a null original model counts as
            // new here; an original without an Id is still mapped and compared.
            bool isNew = _originalModel == null;

            var modifiedModelResult = LinkMapper.MapViewToDto(_modifiedModel, _mandatorId);
            if (modifiedModelResult.Failure)
                throw new Exception($"Failed to map modified link model.");

            var modifiedLink = modifiedModelResult.Value;
            Core.DTO.Link originalLink = null;

            if (!isNew)
            {
                var originalModelResult = LinkMapper.MapViewToDto(_originalModel, _mandatorId);
                if (originalModelResult.Failure)
                    throw new Exception("Failed to map original model.");

                originalLink = originalModelResult.Value;
            }

            // For a new link originalLink stays null in this comparison, and isNew alone already
            // forces the write.
            var isModified = !LinkComparer.DataComparer.Equals(originalLink, modifiedLink);
            if (isNew || isModified)
            {
                var linkVersionResult = _dataAccess.CreateTempVersion(modifiedLink);
                if (linkVersionResult.Failure)
                {
                    _commitManager.Rollback();
                }
                else
                {
                    // The lambda captures the returned Id and Version so the rollback targets this
                    // temp version.
                    _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(linkVersionResult.Value.Id, linkVersionResult.Value.Version));
                }


                if (linkVersionResult.Failure)
                {
                    return Core.Result.Fail(false, $"Failed to save link version. {linkVersionResult.Error}");
                }
            }

            // Reached only when no write failed, so the value is true exactly when a temp version
            // was written.
            return Core.Result.Ok(isNew || isModified);
        }
    }
}
