/*
 * Describes a module's learning path view: a titled path of item nodes, a separately titled list
 * of independent items, a background type held as a plain int, and bookable and status flags. Each
 * node carries its id, title, type, education time text, status, link and lock state.
 */
using System.Collections.Generic;
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.DTO.React.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ModuleLearningPathItemData
    {
        public string independentItemtitle { get; set; }
        public string learningPathTitle { get; set; }
        public List<ItemGaugeNodeData> pathItems { get; set; }
        public List<ItemGaugeNodeData> independentItems { get; set; }
        public int learningPathBackgroundType { get; set; }
        public bool isBookable { get; set; }
        public bool isStatusVisible { get; set; }
    }

    public class ItemGaugeNodeData
    {
        public string itemId { get; set; }
        public string title { get; set; }
        public ItemType itemType { get; set; }
        /// <summary>
        /// Education time is preformatted text here, not a number.
        /// </summary>
        public string educationTime { get; set; }
        public string educationTimeTooltip { get; set; }
        public StatusLevel status { get; set; }
        public string link { get; set; }
        public bool isBlocked { get; set; }
        public string lockIconTooltipText { get; set; }
        public string statusText { get; set; }
        public bool isBookable { get; set; }
        public bool isStatusVisible { get; set; }
    }
}
