/*
 * Display data for one information tile: titles, CSS and font classes, an action, and a SMALL or
 * BIG type from the nested enum.
 */
using WELRODOR.Utils;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ContentInformationViewData
    {
        public enum InformationType
        {
            SMALL = 0,
            BIG = 1,
        }
        /// <summary>
        /// New instances start as SMALL (value 0).
        /// </summary>
        public ContentInformationViewData()
        {
            ContentInformationType = InformationType.SMALL;
        }
        public string title { get; set; }
        public string shortTitle { get; set; }
        public string className { get; set; }
        public string fontClass { get; set; }
        public string actionText { get; set; }
        public string actionLink { get; set; }
        public InformationType ContentInformationType { get; set; }
    }
}
