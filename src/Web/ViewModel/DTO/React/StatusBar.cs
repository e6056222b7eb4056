/*
 * Describes a status bar: its text, icon and style class, together with a status level and the
 * user item condition behind it.
 */
using Veldabex.Web.ViewModel.DTO.React.Enums;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class StatusBar
    {
        public string text { get; set; }
        public string icon { get; set; }
        public string className { get; set; }
        public StatusLevel status { get; set; }
        public UserItemStatusCondition condition { get; set; }
    }
}
