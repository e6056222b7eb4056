/*
 * Groups the search results page's title, result texts, empty-list texts, search id and filters;
 * resultAmount is held as a string rather than a number.
 */
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class SearchResultsPageData
    {
        public string title { get; set; }
        public string resultText { get; set; }
        public string resultAmount { get; set; }
        public string applyFiltersText { get; set; }
        public string emptyListTitleText { get; set; }
        public string emptyListDescriptionText { get; set; }
        public string searchId { get; set; }
        public List<DropdownFilterExtendedData> filtersData { get; set; }
    }
}
