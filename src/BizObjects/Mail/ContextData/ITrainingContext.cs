/*
 * Identifies a training and its organizer by Guids; either may be null.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITrainingContext
    {
        Guid? TrainingId { get; }

        Guid? OrganizerId { get; }
    }
}
