using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// A versioned model whose content (files) is versioned with it.
    /// </summary>
    [ComVisible(true)]
    public interface IContentVersionedModel : IVersionedModel
    {
        ItemContent PrepareItemContent(Guid mandatorId, string contentTypeFolder);
    }
}
