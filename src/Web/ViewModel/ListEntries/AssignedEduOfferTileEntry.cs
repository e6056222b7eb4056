/*
 * A tile whose item type is always EduOffer; it adds a mandatory flag stored as a byte and shows
 * the title, then the description, in its image tooltip.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class AssignedEduOfferTileEntry : BaseTileEntry<Guid>
    {
        public AssignedEduOfferTileEntry(Guid id, string iconUrl,
            string title, string description,
            string linkUrl, byte isMandatory)
            : base(id, ItemType.EduOffer, iconUrl, title,
            description, linkUrl)
        {
            IsMandatory = isMandatory;
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }

        public byte IsMandatory { get; set; }
    }
}
