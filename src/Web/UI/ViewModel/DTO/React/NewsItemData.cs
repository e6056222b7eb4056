/*
 * Data for one news entry on a tile: id, learner-facing title, start date and its localized text,
 * optional photo file id, image source, link and info.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.DTO.React
{
    public class NewsItemData
    {
        public Guid id { get; set; }
        public string titleForLearner { get; set; }
        public DateTime startdate { get; set; }
        public string localizedDate { get; set; }
        public Guid? foto_file_id { get; set; }
        public string imageSource { get; set; }
        public string link { get; set; }
        public string info { get; set; }
    }
}
