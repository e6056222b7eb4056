using Dapper;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.DataAccess;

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
            using (var conn = Database.CreateConnection())
            {
                conn.Open();

                var users = conn.Query<ChatAttendee>(@"
SELECT
    u.intUserCn AS VeldabexId,
    uc.email AS UserPrincipalName,
    er.azureAD_id AS AzureAdId,
    CAST(0 AS BIT) AS IsOwner
FROM
    v_Users u
    LEFT JOIN tblUsersContacts uc
        ON  uc.user_id = u.intUserCn
        AND uc.contactType_id = 1
    LEFT JOIN tblUserExternalReferences er
        ON  er.user_id = u.intUserCn
WHERE
    u.intUserCn IN @userIds
", new { userIds }, commandTimeout: Database.CommandTimeout);

                return users.ToDictionary(
                    key => key.VeldabexId.Value,
                    val => val.GetChatParticipantInfo());
            }
        }
    }
}
