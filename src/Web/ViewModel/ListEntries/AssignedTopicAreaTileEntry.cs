/*
 * A tile built from id, icon, title, description and link, whose image tooltip lists the title
 * followed by the description. It adds no members of its own.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class AssignedTopicAreaTileEntry : BaseTileEntry<Guid>
    {
        public AssignedTopicAreaTileEntry(Guid id, string iconUrl,
            string title, string description,
            string linkUrl)
            : base(id, ItemType.EduOffer, iconUrl, title, 
            description, linkUrl)
        {
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }
    }
}
