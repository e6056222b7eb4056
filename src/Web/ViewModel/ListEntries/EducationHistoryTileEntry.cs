/*
 * A history tile whose base Id is the item id, not the first argument. That first id is kept as
 * StatusId, with an optional Version, and the link is always empty.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class EducationHistoryTileEntry : BaseTileEntry<Guid>
    {
        public EducationHistoryTileEntry(Guid id, Guid item_id, ItemType item_type,
            int? version, string iconUrl, string title, string description)
            : base(item_id, item_type, iconUrl, title, description, string.Empty)
        {
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
            StatusId = id;
            Version = version;
        }
        
        public Guid StatusId { get; set; }
        public int? Version { get; set; }
    }
}
