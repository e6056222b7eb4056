using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IItemContentData
    {
        /// <summary>
        /// Creates a temporary version of the content of an item; the result's value is null when the content did not change.
        /// </summary>
        Result<ItemContent> CreateTempVersion(ItemContent itemContent, string currentContentFolder);

        bool RemoveTempVersion(Guid itemId, int version);
    }
}
