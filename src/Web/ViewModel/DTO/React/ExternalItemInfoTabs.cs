/*
 * Holds the two tab captions for an external item.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ExternalItemInfoTabs
    {
        public string descriptionText { get; set; }
        public string detailsText { get; set; }
    }
}
