/*
 * Writes a temporary version of a document's item content and leaves change detection to the data
 * layer. CreateTempVersion receives the prepared content and the current content folder, and a
 * successful call with a null value means no version was created. A created version registers a
 * rollback with the shared commit manager and is reported as a change. A data-layer failure is
 * logged and triggers Rollback on the manager at once.
 */
using log4net;
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Utils;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public class ItemContentVersionEntity : IVersionEntity
    {
        private readonly IItemContentData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly Core.DTO.ItemContent _itemContent;
        private readonly string _currentContentFolder;
        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo => _commitInfo;

        public ItemContentVersionEntity(IItemContentData dataAccess, VersionCommitManager commitManager, Core.DTO.ItemContent itemContent, string currentContentFolder)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _itemContent = itemContent;
            _currentContentFolder = currentContentFolder;
            _commitInfo = new VersionCommitInfo("tblItemContents", "item_id", false, false, false);
        }

        public Result<bool> SaveVersionIfModified()
        {
            // Only a non-null content with an empty ItemId is rejected; this Fail comes before any
            // rollback is registered or run.
            if (_itemContent != null && _itemContent.ItemId == Guid.Empty)
                return Result.Fail(false, "itemContent must have a valid Id");

            var itemContentVersionResult = _dataAccess.CreateTempVersion(_itemContent, _currentContentFolder);
            if (itemContentVersionResult.Failure)
            {
                Log.Error(itemContentVersionResult.Error);
                _commitManager.Rollback();
                return Result.Fail(false, $"Failed to save document version. {itemContentVersionResult.Error}");
            }

            bool modified = false;
            // A null value means no new version, so nothing is registered and Ok(false) is
            // returned.
            if (itemContentVersionResult.Value != null)
            {
                // The lambda captures the returned ItemId and Version so the rollback targets this
                // temp version.
                _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(itemContentVersionResult.Value.ItemId, itemContentVersionResult.Value.Version));
                modified = true;
            }

            return Result.Ok(modified);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(ItemContentVersionEntity));
    }
}
