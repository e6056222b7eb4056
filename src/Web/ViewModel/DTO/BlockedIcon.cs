/*
 * Element description whose tag defaults to span, plus a navigation URL.
 */
namespace Veldabex.Web.ViewModel.DTO
{
    public class BlockedIcon : BaseHtmlDynamicElement
    {
        public BlockedIcon()
            : base()
        {
            TagElement = "span";
        }

        public string NavigationUrl { get; set; }
    }
}
