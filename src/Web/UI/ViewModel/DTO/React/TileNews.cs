/*
 * Content of a news tile: the news items, a count, a link to the room, button labels and the text
 * for an empty list.
 */
using System.Collections.Generic;

namespace Veldabex.Web.UI.ViewModel.DTO.React
{
    public class TileNews
    {
        public List<NewsItemData> itemList { get; set; }
        public int itemsCount { get; set; }
        public string roomLink { get; set; }
        public string showItemLabel { get; set; }
        public string openNewsLabel { get; set; }
        public string noEntriesText { get; set; }
    }
}
