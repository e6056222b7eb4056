/*
 * Combines the common mail context with the training identifiers and adds the training model, its
 * action type, participants, trainer and reason.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITrainingModelContext : ICoordinatedMailContext, ITrainingContext
    {
        BOTrainingAction.Training TrainingModel { get; }

        /// <summary>
        /// ParticipantId and AffectedUserId are nullable; ParticipantIDList holds several ids,
        /// while Participants is a single string.
        /// </summary>
        int? ParticipantId { get; }

        BOTrainingAction.ActionType TrainingActionType { get; }

        List<int> ParticipantIDList { get; }

        string Reason { get; }

        string MediaType { get; }

        string Preconditions { get; }

        int? AffectedUserId { get; }

        string Participants { get; }

        string Trainer { get; }
    }
}
