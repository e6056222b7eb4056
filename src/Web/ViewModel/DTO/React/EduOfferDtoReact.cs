/*
 * Plain property containers for the education offer pages. The detail sections are built from
 * StandardInfo title/content pairs, and the header extends ItemHeaderInfo with status bar and
 * close-button texts. Tab captions come with a flag for the details tab, and the list view holds
 * three dropdown filters plus empty-list and button texts. The shared header constructor is the
 * only logic in these classes.
 */
using System.Collections.Generic;
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.DTO.React.Enums;
using Veldabex.Web.ViewModel.Interfaces;
using Veldabex.Web.UI.ViewModel.DTO;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class EduOfferDetails
    {
        public StandardInfo standardInfo { get; set; }
    }

    public class EduOfferDetailsMultiStandardInfo
    {
        public List<StandardInfo> standardInfos { get; set; }
        public string emptyText { get; set; }
    }

    public class EduOfferHeaderInfo : ItemHeaderInfo
    {
        /// <summary>
        /// Passes item to ItemHeaderInfo, which copies image, title, description, favorite state,
        /// education time, ratings and permission flag from it, so item must not be null.
        /// </summary>
        public EduOfferHeaderInfo(IItemInfoProperties item) : base(item) { }
      
        public string TextStatusBar { get; set; }
        public string TextButtonModalClose { get; set; }

        public string Status { get; set; }
    }

    public class EduOfferInfoTabs
    {
        public string DescriptionText { get; set; }

        public string DetailsText { get; set; }

        public string ParticipationText { get; set; }

        public bool DetailsTabVisible { get; set; }
    }
    public class EduOfferViewData
    {
        public DropdownFilterData topicAreaFilter { get; set; }
        public DropdownFilterData courseTypeFilter { get; set; }
        public DropdownFilterData statusFilter { get; set; }


        public string backButtontext { get; set; }
        public string emptyListTitleText { get; set; }
        public string emptyListDescriptionText { get; set; }
        public string applyFiltersText { get; set; }
        public bool userHasTopicAreas { get; set; }
    }
}
