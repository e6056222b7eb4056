/*
 * Texts and data for a booking confirmation dialog, including an alternate-manager dropdown filled
 * with autocomplete entries and shown according to a separate flag, and a curriculum info link.
 */
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class BookingItemInfo
    {
        public string TextDialogTitle { get; set; }
        public string TextDialogConfirmation { get; set; }
        public string TextDialogButton { get; set; }
        public string TextDialogAlternateManager { get; set; }
        public string TextDialogCloseButton { get; set; }
        public bool ShowAlternateManagerDropdown { get; set; }
        public List<AutoCompleteEntry> AlternateManagerData { get; set; }
        public string ForwardToCurriculumInfoPageLink { get; set; }
    }
}
