/*
 * A tile whose item type is always Module; its image tooltip shows the title followed by the
 * description. It adds no members.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class ProceedModuleTileEntry : BaseTileEntry<Guid>
    {
        public ProceedModuleTileEntry(Guid id, string iconUrl, string title, string description,
            string linkUrl)
            : base(id, ItemType.Module,
                 iconUrl, title, description, linkUrl)
        {
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }
    }
}
