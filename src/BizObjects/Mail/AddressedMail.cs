/*
 * Holds one mail's addressing: a sender, To, CC and Bcc address collections, and a map of
 * per-address recipient details.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using Veldabex.BizObjects.Mail;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class AddressedMail
    {
        /// <summary>
        /// Keys compare by current culture ignoring case, so keys that differ only in letter case
        /// share one entry.
        /// </summary>
        private Dictionary<string, MailRecipient> _recipientDetails =
            new Dictionary<string, MailRecipient>(StringComparer.CurrentCultureIgnoreCase);

        public Dictionary<string, MailRecipient> RecipientDetails
        {
            get { return _recipientDetails; }
        }

        /// <summary>
        /// The address collections start empty rather than null; From stays null until it is set.
        /// </summary>
        public AddressedMail()
        {
            To = new MailAddressCollection();
            CC = new MailAddressCollection();
            Bcc = new MailAddressCollection();
        }

        public MailAddress From { get; set; }
        public MailAddressCollection To { get; set; }
        public MailAddressCollection CC { get; set; }
        public MailAddressCollection Bcc { get; set; }
    }
}
