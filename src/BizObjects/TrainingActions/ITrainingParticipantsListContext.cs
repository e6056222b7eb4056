using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
    /// <summary>
    /// A training action context that can carry the file id of a participants list to attach to its mails.
    /// </summary>
    [ComVisible(true)]
    public interface ITrainingParticipantsListContext
    {
        Guid? AttachmentFileIDParticipantsList { get; }
    }
}
