using System.Collections.Generic;
using Veldabex.Web.ViewModel.Interfaces;
using Veldabex.Web.UI.ViewModel.DTO;
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    /// <summary>
    /// Flat header data for an item from an external source, keyed by a string externalId rather
    /// than a Guid. Unlike ItemHeaderInfo it has no constructor and every property is settable, so
    /// the caller fills each field, including the status bar, pictograms and ratings.
    /// </summary>
    public class ExternalItemHeaderInfo
    {
        public string externalId { get; set; }
        public int? imageId { get; set; }
        public string imageSource { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Held as a plain int, not an enum, so any integer value is accepted.
        /// </summary>
        public int itemType { get; set; }
        public string description { get; set; }
        public string textCertificate { get; set; }
        public string certificateDownloadLink { get; set; }
        public string textLinkButton { get; set; }
        /// <summary>
        /// Plain int, so it reads 0 when unset; whether it is shown is held separately in
        /// isEducationTimeVisible.
        /// </summary>
        public int educationTime { get; set; }
        public bool isEducationTimeVisible { get; set; }
        public bool isCertificateVisible { get; set; }
        public StatusBar statusData { get; set; }
        public List<Pictogram> pictograms { get; set; }
        public bool isRateable { get; set; }
        public bool showRatingsFromOthers { get; set; }
        public RatingInfo ratings { get; set; }
        public string localizedAverageRating { get; set; }
        public string localizedNumberOfRatings { get; set; }
         public string textBackButton { get; set; }
        public string textButtonModalClose { get; set; }

        public string textTooltipEducationTime { get; set; }
        public string textTooltipCertificate { get; set; }
    }
}
