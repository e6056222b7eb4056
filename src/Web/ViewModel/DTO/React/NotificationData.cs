/*
 * One listed notification: two Guids, sender and recipients, subject, send time with its display
 * text, read and archived flags, and labels.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class NotificationData
    {
        public Guid id { get; set; }
        public Guid notificationId { get; set; }
        public string sender { get; set; }
        public string to { get; set; }
        /// <summary>
        /// Recipients are given both as the single to string and as this list, and the two are set
        /// separately.
        /// </summary>
        public List<string> toRecipientList { get; set; }
        public string subject { get; set; }
        public DateTime sent { get; set; }
        public string sentText { get; set; }
        public bool read { get; set; }
        public bool archived { get; set; }
        public string notificationName { get; set; }

        public string category { get; set; }

        public string messageToText { get; set; }

        public string archiveText { get; set; }
    }
}
