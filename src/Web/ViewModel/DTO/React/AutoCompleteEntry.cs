/*
 * One autocomplete option: an integer value and its display label.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class AutoCompleteEntry
    {
        public int value { get; set; }
        public string label { get; set; }
    }
}
