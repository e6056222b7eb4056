/*
 * Data for a small course card: identity, texts, image and link, the item and linked-object types,
 * a status bar, pictograms and switch texts, plus blocked and status-visibility flags and a result
 * count. The itemId is carried as a string, not a Guid.
 */
using Veldabex.Core.Enums;
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class CourseCardSmallData
    {
        public string itemId { get; set; }
        public string title { get; set; }
        public string imageSource { get; set; }
        public string hoverText { get; set; }
        public string noEntriesText { get; set; }
        public string link { get; set; }
        public string description { get; set; }

        public bool isBlocked { get; set; }
        public ItemType itemType { get; set; }
        public LinkedObjectType linkedObjectType { get; set; }
        public StatusBar status { get; set; }
        public List<Pictogram> pictograms { get; set; }
        public string[] switchTexts { get; set; }
        public int resultAmount { get; set; }
        public bool isStatusVisible { get; set; }
    }
}
