/*
 * Settings for a certification list: one status dropdown filter and the texts shown when the
 * filtered list is empty.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class CertificationViewData
    {
        public DropdownFilterData certificationStatuses { get; set; }

        // empty list state properties
        public string emptyListTitleText { get; set; }
        public string emptyListDescriptionText { get; set; }
        public string applyFiltersText { get; set; }
    }
}
