/*
 * Carries the education history view's content blocks and its filter list, where each filter uses
 * the extended dropdown form with its own id and value column names.
 */
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{

    public class EducationHistoryViewData
    {

        public StandardInfo standardInfo { get; set; }

        public ContentInformationViewData contentInformation { get; set; }
        public string applyFiltersText { get; set; }
        public List<DropdownFilterExtendedData> filters { get; set; }
    }

}
