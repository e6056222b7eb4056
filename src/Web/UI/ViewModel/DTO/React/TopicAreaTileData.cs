/*
 * Describes a topic area tile: its id, title, image, hover text, empty-list text and link.
 */
namespace Veldabex.Web.UI.ViewModel.DTO.React
{
    public class TopicAreaTileData
    {
        public string topicAreaId { get; set; }
        public string title { get; set; }
        public string imageSource { get; set; }
        public string hoverText { get; set; }
        public string noEntriesText { get; set; }
        public string itemLink { get; set; }
    }
}
