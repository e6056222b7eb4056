/*
 * Records a temporary version of an item's uploaded content through a stored procedure, and
 * deletes such a version again by item id and version number. Database failures reach the caller
 * as a failed result, while "nothing to version" is an Ok result carrying null.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The contents (uploaded files) of items (table tblItemContents) and their temporary versions.
    /// </summary>
    [ComVisible(true)]
    public class BOItemContents : IItemContentData
    {
        public Result<ItemContent> CreateTempVersion(ItemContent itemContent, string currentContentFolder)
        {
            if (itemContent == null)
            {
                // no content given: nothing to version
                return Result.Ok<ItemContent>(null);
            }

            // The procedure also gets the current content folder; an empty version from it means
            // the content was unchanged.
            var result = DbVersionData.CreateTempVersionIfChanged("sp_CreateItemContentTempVersion", new
            {
                item_id = itemContent.ItemId,
                mandator_id = itemContent.MandatorId,
                name = itemContent.Name,
                size = itemContent.Size,
                checksum = itemContent.Checksum,
                contentTypeFolder = itemContent.ContentTypeFolder,
                currentContentFolder
            });
            if (result.Failure)
            {
                return Result.Fail<ItemContent>(result.Error);
            }

            // no new version: the content did not change
            var version = result.Value;
            if (!version.HasValue)
            {
                return Result.Ok<ItemContent>(null);
            }

            // The passed object itself is changed and returned, so the caller's instance carries
            // the new version number.
            itemContent.Version = version.Value;
            return Result.Ok(itemContent);
        }

        public bool RemoveTempVersion(Guid itemId, int version)
        {
            // Only success is reported; the error text of a failed delete is not passed on to the
            // caller.
            return DbVersionData.DeleteTempVersion(itemId, version, "tblItemContents", "item_id").Success;
        }
    }
}
