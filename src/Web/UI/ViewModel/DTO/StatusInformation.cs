/*
 * Holds an item's progress state together with optional dates for expiry, voluntary overwrite, new
 * credit points and first notification.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Web.UI.ViewModel.DTO
{
    public class StatusInformation
    {
        /// <summary>
        /// A new instance reports Untouched, and every date stays null until it is set.
        /// </summary>
        public StatusInformation()
        {
            this.Status = ProgressState.Untouched;
        }

        public ProgressState Status { get; set; }
        public DateTime? Expired { get; set; }
        public DateTime? VoluntaryOverwritten { get; set; }
        public DateTime? ReadyForNewCreditPoints { get; set; }
        public DateTime? FirstNotification { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
