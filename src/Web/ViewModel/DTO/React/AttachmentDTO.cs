/*
 * One attachment: optional id, file name, link, and an alternate view's MIME type and contents.
 */
using System;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class AttachmentDTO
    {
        public Guid? id { get; set; }
        public string fileName { get; set; }
        public string link { get; set; }
        public string alternateViewMIME { get; set; }
        public string alternateViewContents { get; set; }
    }
}
