/*
 * Holds the texts and content for an education catalogue tile and its information panel.
 */
using Veldabex.Web.ViewModel.DTO.React;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class EducationCatalogueViewData
    {
        /// <summary>
        /// Creates both nested objects up front, so a fresh instance has a non-null standardInfo
        /// and contentInformation; the three strings stay null until assigned.
        /// </summary>
        public EducationCatalogueViewData()
        {
            standardInfo = new StandardInfo();
            contentInformation = new ContentInformationViewData();
        }
        public StandardInfo standardInfo { get; set; }
        public ContentInformationViewData contentInformation { get; set; }
        public string moreInformation { get; set; }
        public string tileHoverText { get; set; }
        public string closeInformation { get; set; }

    }

    
}
