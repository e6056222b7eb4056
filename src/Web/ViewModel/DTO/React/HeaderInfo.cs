/*
 * Header data for an item detail page, extending ItemHeaderInfo with certificate, cancel and
 * rebook, certification start, chat and contact fields.
 */
using Veldabex.Core.DTO;
using Veldabex.Web.UI.ViewModel.DTO;
using Veldabex.Web.ViewModel.Interfaces;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class HeaderInfo : ItemHeaderInfo
    {
        /// <summary>
        /// Delegates to the ItemHeaderInfo constructor, so the values taken from item are in place
        /// before any of the settable properties below are assigned; item must not be null.
        /// </summary>
        public HeaderInfo(IItemInfoProperties item) : base(item) { }
        public string CertificateDownloadLink { get; set; }
        public string TextCertificate { get; set; }
        public string TextCancelBookingButton { get; set; }
        public string TextRestartBookingButton { get; set; }
        public string LocalizedNumberOfRatings { get; set; }
        public string LocalizedAverageRating { get; set; }
        public string TextButtonStartCertification { get; set; }
        public string TooltipButtonStartCertification { get; set; }
        public string TextButtonModalClose { get; set; }
        public string ConfirmationDialogText { get; set; }
        public string SuccessFeedbackText { get; set; }
        public string ChatText { get; set; }
        public string ChatUrl { get; set; }
        public bool IsEduCatalog { get; set; }
        /// <summary>
        /// IsCancellable and IsRebookable are separate flags, and nothing here keeps them mutually
        /// exclusive.
        /// </summary>
        public bool IsCancellable { get; set; }
        public bool IsRebookable { get; set; }

        public bool IsExtendedCurriculum { get; set; }
        public string ForwardAfterCancelLink { get; set; }
        public string CancelConfirmationDialogText { get; set; }

        public ContactInfo ContactData { get; set; }
        public string TextContact { get; set; }

        public string Status { get; set; }

    }

    
}
