/*
 * Decides whether the document-specific part of an edited document differs from its saved state
 * and, if so, writes a temporary version through the document data layer. Both view models are
 * mapped to DTOs with the mandator id and compared with DocumentComparer.DataComparer. A missing
 * original model, or one without an Id, counts as new. A created temp version registers a rollback
 * with the shared commit manager, and the coordinator later reads CommitInfo to commit.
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
    public class DocumentVersionEntity : IVersionEntity
    {
        private readonly IDocumentData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly DocumentModel _originalModel;
        private readonly DocumentModel _modifiedModel;
        private readonly Guid _mandatorId;
        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo => _commitInfo;

        public DocumentVersionEntity(IDocumentData dataAccess, VersionCommitManager commitManager, DocumentModel originalModel, DocumentModel modifiedModel, Guid mandatorId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;
            // Table name and key column for the commit manager; the three flags start false and
            // this class never changes them.
            _commitInfo = new VersionCommitInfo("tblDocuments", "id", false, false, false);
        }

        /// <summary>
        /// Returns Ok(true) when a temp version was written, Ok(false) when nothing differed, and
        /// Fail when the data layer rejected the version. A missing Id or a mapping failure throws
        /// instead, so those cases bypass the coordinator's Fail handling.
        /// </summary>
        public Core.Result<bool> SaveVersionIfModified()
        {
            if (!_modifiedModel.Id.HasValue || _modifiedModel.Id.Value == Guid.Empty)
                throw new Exception("modifiedModel must have a valid Id");

            bool isNew = _originalModel == null || !_originalModel.Id.HasValue;

            var modifiedModelResult = DocumentMapper.MapViewToDto(_modifiedModel, _mandatorId);
            if (modifiedModelResult.Failure)
                throw new Exception($"Failed to map modified document model.");

            var modifiedDocument = modifiedModelResult.Value;
            Core.DTO.Document originalDocument = null;

            if (!isNew)
            {
                var originalModelResult = DocumentMapper.MapViewToDto(_originalModel, _mandatorId);
                if (originalModelResult.Failure)
                    throw new Exception("Failed to map original model.");

                originalDocument = originalModelResult.Value;
            }

            // For a new document originalDocument stays null and is compared against the mapped
            // modified document; isNew alone already forces a save.
            var isModified = !DocumentComparer.DataComparer.Equals(originalDocument, modifiedDocument);
            if (isNew || isModified)
            {
                if (modifiedModelResult.Failure)
                {
                    throw new Exception("Failed to map modified document model.");
                }

                var documentVersionResult = _dataAccess.CreateTempVersion(modifiedModelResult.Value);
                if (documentVersionResult.Failure)
                {
                    // Rollback is called on the shared manager, which also holds the rollbacks
                    // registered by entities that ran earlier in the same save.
                    _commitManager.Rollback();
                }
                else
                {
                    // The lambda captures the returned Id and Version, so the rollback targets
                    // exactly this temp version.
                    _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(documentVersionResult.Value.Id, documentVersionResult.Value.Version));
                }


                if (documentVersionResult.Failure)
                {
                    return Core.Result.Fail(false, "Failed to save document version");
                }

                return Core.Result.Ok(true);
            }

            return Core.Result.Ok(false);
        }
    }
}
