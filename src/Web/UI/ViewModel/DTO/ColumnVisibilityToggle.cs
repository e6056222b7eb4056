/*
 * Asks for a named column in the list given by ListId to be shown or hidden.
 */
namespace Veldabex.Web.UI.ViewModel.DTO
{
    public class ColumnVisibilityToggle
    {
        public string ListId { get; set; }
        public string ColumnName { get; set; }
        public bool DoMakeVisible { get; set; }
    }
}
