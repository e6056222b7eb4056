/*
 * Groups the notification center's title, apply-filters and empty-list texts with its extended
 * dropdown filters.
 */
using System.Collections.Generic;
using Veldabex.Web.ViewModel.DTO.React;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class NotificationCenterPageData
    {
        public string title { get; set; }
        public string applyFiltersText { get; set; }
        public string emptyListTitleText { get; set; }
        public string emptyListDescriptionText { get; set; }
        public List<DropdownFilterExtendedData> filtersData { get; set; }
    }
}
