/*
 * Holds an icon name, label, link target and tooltip for one icon button.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class IconButtonProps
    {
        public string icon { get; set; }
        public string text { get; set; }
        public string link { get; set; }
        public string tooltip { get; set; }
    }
}
