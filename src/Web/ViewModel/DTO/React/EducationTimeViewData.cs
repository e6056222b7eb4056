/*
 * Groups the education time view's three dropdown filters with the texts shown when the list is
 * empty and on the apply-filters button.
 */
using System.Text.Json.Serialization;


namespace Veldabex.Web.ViewModel.DTO.React
{
    public class EducationTimeViewData
    {
        public DropdownFilterData itemTypeFilter { get; set; }

        public DropdownFilterData possibleScoringPointInTimeFilter { get; set; }

        public DropdownFilterData userQualificationsFilter { get; set; }

        public string emptyListTitleText { get; set; }

        public string emptyListDescriptionText { get; set; }
        public string applyFiltersText { get; set; }
    }
}
