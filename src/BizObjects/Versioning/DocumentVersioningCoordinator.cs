/*
 * Saves one edited document as a set of temporary versions across the item, document, item
 * content, recertification excluded target group and OU permission tables, then commits them
 * together. SaveVersion builds one version entity per table, all sharing the same commit manager,
 * and runs them in order. Each entity detects its own changes and registers rollbacks for what it
 * wrote. The commit infos of every entity that ran are gathered, and CommitVersion is called only
 * if at least one entity reported a change.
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
    public class DocumentVersioningCoordinator : IVersioningCoordinator<DocumentModel>
    {
        private readonly IDocumentData _documentDal;
        private readonly IItemData _itemDal;
        private readonly IItemContentData _itemContentDal;
        private readonly IRecertificationExcludedTargetGroupsData _recertificationExcludedTargetGroupsDal;
        private readonly IItemOUPermissionsData _itemOuPermissionsData;
        private readonly VersionCommitManager _commitManager;
        private readonly string _currentDocumentFolder;
        private readonly string _contentTypeFolder;
        /// <summary>
        /// Rebuilt on every SaveVersion call, so it holds only the entities of the latest save.
        /// </summary>
        private List<IVersionEntity> _versionEntities;
        /// <summary>
        /// Created once in the constructor and never cleared here; each SaveVersion call appends to
        /// it.
        /// </summary>
        private List<VersionCommitInfo> _commitInfo;

        public DocumentVersioningCoordinator(IDocumentData documentDal, IItemData itemDal, IItemContentData itemContentDal,
            IRecertificationExcludedTargetGroupsData recertificationExcludedTargetGroupsDal, IItemOUPermissionsData itemOuPermissionsData,
            VersionCommitManager commitManager, string currentDocumentFolder, string contentTypeFolder)
        {
            _documentDal = documentDal;
            _itemDal = itemDal;
            _itemContentDal = itemContentDal;
            _recertificationExcludedTargetGroupsDal = recertificationExcludedTargetGroupsDal;
            _itemOuPermissionsData = itemOuPermissionsData;
            _commitManager = commitManager;
            _currentDocumentFolder = currentDocumentFolder;
            _contentTypeFolder = contentTypeFolder;
            _commitInfo = new List<VersionCommitInfo>();
        }

        /// <summary>
        /// Save any changes made to title, item content and associations.
        /// </summary>
        /// <param name="originalModel">The original model</param>
        /// <param name="modifiedModel">The editted model</param>
        /// <param name="mandatorId">The mandator Id</param>
        /// <param name="countAllTrainingTitlesForStatus">Not used by this coordinator</param>
        /// <param name="currentUserId">ID of the user that saves the document</param>
        public Core.Result<bool> SaveVersion(DocumentModel originalModel, DocumentModel modifiedModel, Guid mandatorId, int currentUserId,
            bool countAllTrainingTitlesForStatus = false)
        {
            // Returns Fail rather than throwing, unlike the entities, which throw on the same
            // missing Id; no entity is built and nothing is written.
            if (!modifiedModel.Id.HasValue || modifiedModel.Id.Value == Guid.Empty)
                return Core.Result.Fail(false, "modifiedModel must have a valid Id");

            // Order matters: the item row is versioned first, and a failing entity stops the loop,
            // so later tables are not touched. Item content is prepared from the modified model
            // with the content type folder. originalModel may be null, which passes null original
            // collections to the last two entities.
            _versionEntities = new List<IVersionEntity>()
            {
                new ItemVersionEntity(_itemDal, _commitManager, originalModel, modifiedModel, mandatorId, currentUserId),
                new DocumentVersionEntity(_documentDal, _commitManager, originalModel, modifiedModel, mandatorId),
                new ItemContentVersionEntity(_itemContentDal, _commitManager, modifiedModel.PrepareItemContent(mandatorId, _contentTypeFolder), _currentDocumentFolder),
                new RecertificationExcludedTargetGroupsVersionEntity(_recertificationExcludedTargetGroupsDal, _commitManager, modifiedModel.Id.Value,
                    originalModel?.RecertificationExcludedTargetGroups, modifiedModel.RecertificationExcludedTargetGroups),
                new ItemOUPermissionsVersionEntity(_itemOuPermissionsData, _commitManager, modifiedModel.Id.Value,
                    originalModel?.Authorization.OrganisationUnitsPermissions, modifiedModel.Authorization.OrganisationUnitsPermissions),
            };

            bool modified = false;
            foreach (var entity in _versionEntities)
            {
                // Entities can also throw on a missing Id or a mapping error; those exceptions are
                // not caught here.
                var result = entity.SaveVersionIfModified();
                if (result.Failure)
                {
                    Log.Error(result.Error);
                    // The table name in the message identifies the failing entity; the detailed
                    // error goes only to the log.
                    return Core.Result.Fail(false, $"Failed to save {entity.CommitInfo.TableName} version");
                }

                // Any single true result marks the whole save as modified, e.g. results false,
                // true, false, false, false give modified = true.
                modified |= result.Value;
                // Commit infos of unchanged entities are added too, so CommitVersion sees every
                // table of the document.
                _commitInfo.Add(entity.CommitInfo);
            }

            if (modified)
            {
                // All temp versions of this save are committed under the document's Id in one
                // call.
                var commitResult = _commitManager.CommitVersion(modifiedModel.Id.Value, _commitInfo);

                if (commitResult.Failure)
                {
                    return Core.Result.Fail(false, commitResult.Error);
                }
            }

            // Ok(false) means no entity reported a change and CommitVersion was not called.
            return Core.Result.Ok(modified);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentVersioningCoordinator));
    }
}
