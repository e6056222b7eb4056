/*
 * Holds a pictogram's label, tooltip, style class and which corner is rounded.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class Pictogram
    {
        public string text { get; set; }
        public string tooltipText { get; set; }
        public string className { get; set; }
        public CornerType roundedCornerType { get; set; }
    }
}
