/*
 * Chooses the attachments for a training action mail. A preset, non-empty _attachmentIDs list is
 * returned as is. Otherwise feedback results are generated and exported through a late-bound
 * report generator, but only when the message contains the feedback result placeholder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.AttachmentGenerators
{
    [ComVisible(true)]
    public class TrainingActionAttachmentFeedbackGenerator : IBaseAttachmentGenerator
    {
        public List<Guid> _attachmentIDs;

        public dynamic ReportGenerator { get; private set; }

        public TrainingActionAttachmentFeedbackGenerator (dynamic reportGenerator)
        {
            this.ReportGenerator = reportGenerator;
        }

        public List<Guid> GetAttachmentIDs(string message)
        {
            // A null or empty preset list means "generate from the message".
            if(_attachmentIDs != null && _attachmentIDs.Count > 0)
            {
                return _attachmentIDs;
            }

            var attachments = new List<Guid>();

            // A missing placeholder or a null generator yields an empty list rather than null.
            if ((message.Contains("{attachmentFeedbackResult}") && ReportGenerator != null))
            {
                // Bound at run time, so the returned value must convert to Guid.
                attachments.Add(ReportGenerator.GenerateAndExportFeedbackResults());
            }

            return attachments;
        }
    }
}
