/*
 * Groups the favorites tab's item type, status and sorting dropdowns with its empty-list and
 * apply-filters texts.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class FavoritesTabData
    {
        public DropdownFilterData itemTypeFilter { get; set; }
        public DropdownFilterData statusFilter { get; set; }
        public DropdownFilterData sortingFilter { get; set; }
        public string emptyListTitleText { get; set; }
        public string emptyListDescriptionText { get; set; }
        public string applyFiltersText { get; set; }
    }
}
