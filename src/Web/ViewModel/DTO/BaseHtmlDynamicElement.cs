/*
 * Holds the tooltip, text, CSS class and tag name for one generated HTML element.
 */
namespace Veldabex.Web.ViewModel.DTO
{
    public class BaseHtmlDynamicElement
    {
        public string ToolTip { get; set; }
        public string Text { get; set; }
        public string CssClass { get; set; }
        public string TagElement { get; set; }
    }
}
