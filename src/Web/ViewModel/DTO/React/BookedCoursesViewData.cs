/*
 * Settings for the booked-courses view: three dropdown filters, plus the title, description,
 * filter hint and action link shown when the filtered list is empty. All members default to null.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class BookedCoursesViewData
    {
        public DropdownFilterData topicAreaFilter { get; set; }
        public DropdownFilterData itemTypeFilter { get; set; }
        public DropdownFilterData statusFiler { get; set; }

        // empty list state properties
        public string emptyListTitleText { get; set; }
        public string emptyListDescriptionText { get; set; }
        public string applyFiltersText { get; set; }
        public string actionLink { get; set; }
        public string actionText { get; set; }
    }
}
