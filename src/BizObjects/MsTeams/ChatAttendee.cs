using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.MsTeams
{
    /// <summary>
    /// A Veldabex user as a member of an MS Teams chat.
    /// </summary>
    [ComVisible(true)]
    public class ChatAttendee
    {
        private const string UserBindKey = "user@odata.bind";
        private const string UserBindFormat = @"https://graph.microsoft.com/v1.0/users('{0}')";

        public int? VeldabexId { get; set; }
        public string UserPrincipalName { get; set; }
        public Guid? AzureAdId { get; set; }
        public bool IsOwner { get; set; }

        /// <summary>
        /// The chat member to send to MS Teams: bound to the Azure AD user when its id is known, else to its user principal name.
        /// </summary>
        public AadUserConversationMember GetChatParticipantInfo()
        {
            var member = new AadUserConversationMember
            {
                Roles = IsOwner
                    ? new List<string> { "owner" }
                    : new List<string>(),
                Email = UserPrincipalName
            };

            if (AzureAdId != null)
            {
                member.UserId = AzureAdId.ToString();
            }

            member.AdditionalData = new Dictionary<string, object>
            {
                { UserBindKey, string.Format(UserBindFormat, member.UserId ?? UserPrincipalName) }
            };

            return member;
        }

        /// <summary>
        /// The chat members of the given Veldabex users, by user id.
        /// </summary>
        public static Dictionary<int, AadUserConversationMember> ConvertUsersToParticipants(IEnumerable<int> userIds)
        {
            return OnlineMeetingAttendee.QueryUsers<ChatAttendee>(userIds).ToDictionary(
                key => key.VeldabexId.Value,
                val => val.GetChatParticipantInfo());
        }
    }
}
