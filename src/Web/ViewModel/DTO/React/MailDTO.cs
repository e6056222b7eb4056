/*
 * Describes an outgoing mail. MailDetails holds the body, the recipients with their labels and an
 * alternate view given as two strings, and MailDTO adds a list of attachments.
 */
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class MailDetails
    {
        public string body { get; set; }
        public string mailCC { get; set; }
        public string mailTo { get; set; }
        public string mailToText { get; set; }
        public string mailFromText { get; set; }
        public string mailCcText { get; set; }
        public string alternateViewMIME { get; set; }
        public string alternateViewContents { get; set; }
    }

    public class MailDTO
    {
        public List<AttachmentDTO> Attachments { get; set; }
        public MailDetails MailDetails { get; set; }
    }
}
