/*
 * Collects the outcome of a chat membership change as three lists of Graph conversation members.
 */
using Microsoft.Graph;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.BizObjects.MsTeams.Chat
{
    public class ChatParticipantChangeResult
    {
        public List<AadUserConversationMember> CurrentParticipants { get; } = new List<AadUserConversationMember>();
        public List<AadUserConversationMember> RemovedParticipants { get; } = new List<AadUserConversationMember>();
        public List<AadUserConversationMember> AddedParticipants { get; } = new List<AadUserConversationMember>();

        /// <summary>
        /// Returns true when at least one member was removed or added; CurrentParticipants plays no
        /// part in the result.
        /// </summary>
        public bool WereParticpantsChanged()
        {
            return RemovedParticipants.Any() || AddedParticipants.Any();
        }
    }
}
