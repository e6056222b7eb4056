/*
 * Returns a fixed set of attachment IDs chosen at construction, whatever the message text says.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.AttachmentGenerators
{
    [ComVisible(true)]
    public class FixedFileListAttachmentGenerator : IBaseAttachmentGenerator
    {
        private readonly List<Guid> attachmentIDs;

        public FixedFileListAttachmentGenerator(List<Guid> attachmentIDs)
        {
            // A null argument becomes an empty list, so GetAttachmentIDs never returns null.
            this.attachmentIDs = attachmentIDs ?? new List<Guid>();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, on every call.
        /// </summary>
        public List<Guid> GetAttachmentIDs(string message)
        {
            return attachmentIDs;
        }
    }
}
