/*
 * Four flags, one per corner: top-left, top-right, bottom-left and bottom-right.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class Corner
    {
        public bool topLeft { get; set; }
        public bool topRight { get; set; }
        public bool bottomLeft { get; set; }
        public bool bottomRight { get; set; }
    }
}
