/*
 * Extends the item header built from an item's properties with rating, contact and certificate
 * texts, visibility flags, workflow status and start-button data.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.Interfaces;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ContentItemHeaderInfo : ItemHeaderInfo
    {
        /// <summary>
        /// Passes the item straight to the base constructor; every member added here starts unset
        /// and is assigned afterwards.
        /// </summary>
        public ContentItemHeaderInfo(IItemInfoProperties item) : base(item) { }
        public string LocalizedNumberOfRatings { get; set; }
        public string LocalizedAverageRating { get; set; }
        public string TextButtonModalClose { get; set; }
        public string TextContact { get; set; }
        public string TextCertificate { get; set; }
        public string CertificateDownloadLink { get; set; }

        public bool IsEduCatalog { get; set; }
        public bool IsFavoriteButtonVisible { get; set; }
        public bool IsRatingVisible { get; set; }

        // programmatically set workflow infos
        public string Status { get; set; }
        /// <summary>
        /// Nullable, so a missing duration can be told apart from zero; LearningDurationText holds
        /// the display form.
        /// </summary>
        public double? LearningDuration { get; set; }
        public string LearningDurationText { get; set; }

        public string TextButtonStart { get; set; } 

        public string StartButtonLink { get; set; }
        public bool IsBlocked { get; set; }
        public ContactInfo ContactData { get; set; }
    }
}
