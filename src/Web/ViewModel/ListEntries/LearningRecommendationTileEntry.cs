/*
 * A tile that takes the item id and type as given and adds no members; its image tooltip lists the
 * title, then the description.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class LearningRecommendationTileEntry : BaseTileEntry<Guid>
    {
        public LearningRecommendationTileEntry(Guid item_id, ItemType item_type,
            string iconUrl,
            string title,
            string description,
            string linkUrl)
            : base(item_id, item_type, iconUrl, title, description, linkUrl)
        {
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }
    }
}
