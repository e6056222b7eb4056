/*
 * Data for a content item's info tabs: description and rating texts, rating-tab visibility, a
 * certificate link and action texts.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ContentInfoTabs
    {
        public string DescriptionText { get; set; }
        public string RatingText { get; set; }
        public bool RatingTabVisible { get; set; }
        public string CertificateDownloadLink { get; set; }
        public ContentActions contentActions { get; set; }
    }
}
