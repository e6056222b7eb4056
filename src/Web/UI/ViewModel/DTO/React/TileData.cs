/*
 * Describes one tile for the React client: title, description and image, item type and id, status
 * bar and whether it is shown, pictograms, a text button's icon and tooltip, icon buttons, hover
 * and empty texts, and the item link.
 */
using System.Collections.Generic;
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.DTO.React;

namespace Veldabex.Web.UI.ViewModel.DTO.React
{
    public class TileData
    {
        public string title { get; set; }
        public string description { get; set; }
        public string imageSource { get; set; }
        public ItemType itemType { get; set; }
        public StatusBar status { get; set; }
        public string hoverText { get; set; }
        public string noEntriesText { get; set; }
        public string itemId { get; set; }
        public List<Pictogram> pictograms { get; set; }
        public string textButtonIcon { get; set; }
        public string textButtonTooltip { get; set; }
        public string itemLink { get; set; }
        public List<IconButtonProps> buttons { get; set; }
        public bool isStatusVisible { get; set; }
    }
}
