/*
 * Turns Veldabex users and trainers, read from the database with Dapper, into Microsoft Graph
 * meeting participants, and gives those participants a JSON shape. The two static converters query
 * rows into OnlineMeetingAttendee objects, and each object's GetMeetingParticipantInfo builds a
 * MeetingParticipantInfo. Results are keyed by user id or trainer id. MeetingParticipantJson
 * rewrites one participant with a lowercase role string, and OnlineMeetingJson nests a list of
 * them under participants.attendees.
 */
using Dapper;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.MsTeams
{
    [ComVisible(true)]
    public class OnlineMeetingAttendee
    {
        public int? VeldabexId { get; set; }
        public string UserPrincipalName { get; set; }
        public Guid? AzureAdId { get; set; }
        public bool IsTrainer { get; set; }
        public Guid? TrainerId { get; set; }

        /// <summary>
        /// Trainers get the Presenter role and everyone else gets Attendee. The participant is
        /// identified by Azure AD id when there is one, otherwise by UPN.
        /// </summary>
        public MeetingParticipantInfo GetMeetingParticipantInfo()
        {
            var attendee = new MeetingParticipantInfo
            {
                Role = this.IsTrainer
                    ? OnlineMeetingRole.Presenter
                    : OnlineMeetingRole.Attendee
            };

            // Identity and Upn are never both set. A row with neither ends up with a null Upn.
            if (AzureAdId != null)
            {
                attendee.Identity = new IdentitySet
                {
                    User = new Identity { Id = AzureAdId.ToString() }
                };
            }
            else
            {
                attendee.Upn = UserPrincipalName;
            }

            return attendee;
        }

        /// <summary>
        /// Ids with no row in v_Users are missing from the result. Each key comes from intUserCn,
        /// so VeldabexId is never null here.
        /// </summary>
        public static Dictionary<int, MeetingParticipantInfo> ConvertUsersToParticipants(IEnumerable<int> userIds)
        {
            return QueryUsers<OnlineMeetingAttendee>(userIds).ToDictionary(
                key => key.VeldabexId.Value,
                val => val.GetMeetingParticipantInfo());
        }

        /// <summary>
        /// The Veldabex users <paramref name="userIds"/> with their user principal name and Azure AD id (as attendees that are no trainers).
        /// </summary>
        internal static IEnumerable<T> QueryUsers<T>(IEnumerable<int> userIds)
        {
            // Dapper's Query buffers by default, so the rows are read before the connection is
            // disposed.
            using (var conn = Database.CreateConnection())
            {
                conn.Open();

                // Dapper expands IN @userIds into one parameter per id. The constant 0 maps to
                // IsTrainer = false.
                return conn.Query<T>(@"
SELECT
    u.intUserCn AS VeldabexId,
    uc.email AS UserPrincipalName,
    er.azureAD_id AS AzureAdId,
    0 AS IsTrainer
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
            }
        }

        /// <summary>
        /// Internal trainers, those linked to a user row, take email and Azure AD id from the user.
        /// External trainers take the email on the trainer row, so they are always matched by UPN.
        /// Deleted trainers are excluded.
        /// </summary>
        public static Dictionary<Guid, MeetingParticipantInfo> ConvertTrainersToParticipants(IEnumerable<Guid> trainerIds)
        {
            using (var conn = Database.CreateConnection())
            {
                conn.Open();

                var trainers = conn.Query<OnlineMeetingAttendee>(@"
-- Internal
SELECT
    u.intUserCn AS VeldabexId,
    uc.email AS UserPrincipalName,
    er.azureAD_id AS AzureAdId,
    CAST(1 AS BIT) AS IsTrainer,
    t.id as TrainerId
FROM
    tblTrainers t
    JOIN v_Users u
        ON  u.intUserCn = t.[user_id]
    LEFT JOIN tblUsersContacts uc
        ON  uc.user_id = u.intUserCn
        AND uc.contactType_id = 1
    LEFT JOIN tblUserExternalReferences er
        ON  er.user_id = u.intUserCn
WHERE
    t.id IN @trainerIds
    AND t.deleted IS NULL

UNION

-- External
SELECT
    NULL AS VeldabexId,
    email AS UserPrincipalName,
    NULL AS AzureAdId,
    CAST(1 AS BIT) AS IsTrainer,
    id as TrainerId
FROM
    tblTrainers
WHERE
    id IN @trainerIds
    AND deleted IS NULL
    AND [user_id] IS NULL
", new { trainerIds }, commandTimeout: Database.CommandTimeout);

                // The dictionary is built inside the using, while the connection is still open.
                return trainers.ToDictionary(
                    key => key.TrainerId.Value,
                    val => val.GetMeetingParticipantInfo());
            }
        }
    }

    [ComVisible(true)]
    public class MeetingParticipantJson
    {
        [JsonPropertyName("identity")]
        public IdentitySet Identity { get; set; }

        [JsonPropertyName("role")]
        public string Role { get; set; }

        [JsonPropertyName("upn")]
        public string Upn { get; set; }

        public MeetingParticipantJson(MeetingParticipantInfo attendee)
        {
            Identity = attendee.Identity;
            Upn = attendee.Upn;
            // A null role stays null. Attendee becomes "attendee", and any other role, such as
            // Presenter, becomes "coorganizer".
            Role = attendee.Role == null
                ? null
                : attendee.Role != OnlineMeetingRole.Attendee
                    ? "coorganizer"
                    : attendee.Role.ToString().ToLower();
        }
    }

    [ComVisible(true)]
    public class MeetingParticipantsJson
    {
        /// <summary>
        /// Starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        [JsonPropertyName("attendees")]
        public List<MeetingParticipantJson> Attendees { get; set; } = new List<MeetingParticipantJson>();
    }

    /// <summary>
    /// Serializes as {"participants":{"attendees":[...]}}.
    /// </summary>
    [ComVisible(true)]
    public class OnlineMeetingJson
    {
        [JsonPropertyName("participants")]
        public MeetingParticipantsJson Participants { get; set; }
    }
}
