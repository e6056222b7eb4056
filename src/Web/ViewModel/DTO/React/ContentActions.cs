/*
 * Texts for a content item's action area, with three flags that say whether the education time,
 * certificate and rating parts are shown.
 */
namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ContentActions
    {
        public string certificateText { get; set; }
        public string dateAndPlaceText { get; set; }
        public string educationTimeText { get; set; }
        public string learningDurationText { get; set; }
        public string costsText { get; set; }
        public bool isEducationTimeVisible { get; set; }
        public bool isCertificateVisible { get; set; }
        public bool isRatingVisible { get; set; }
    }
}
