// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x needs Microsoft.Graph.Core 2.x, which no registry here serves).
// Written from its callers in Veldabex: the model classes with the properties Veldabex reads and writes. On the wire
// (see Serialization.cs) they are JSON as Graph's: camelCase names, "@odata.type" naming the derived type, the
// properties that have no member in AdditionalData. The few that Veldabex (de)serializes itself with System.Text.Json
// (the meeting participants) carry the System.Text.Json names too, as the v4 library's models do.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Stj = System.Text.Json.Serialization;

namespace Microsoft.Graph
{
    /// <summary>
    /// An object of Microsoft Graph with an id; <see cref="AdditionalData"/> holds the properties that have no member
    /// (e.g. "user@odata.bind", "members@delta", "@removed").
    /// </summary>
    public class Entity
    {
        public string Id { get; set; }

        /// <summary>The type of the object, e.g. "#microsoft.graph.user".</summary>
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    // Directory (Azure AD)

    public class DirectoryObject : Entity
    {
        public DirectoryObject()
        {
            ODataType = "#microsoft.graph.directoryObject";
        }
    }

    public class User : DirectoryObject
    {
        public User()
        {
            ODataType = "#microsoft.graph.user";
        }

        public string DisplayName { get; set; }

        public string UserPrincipalName { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public string Mail { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string CompanyName { get; set; }

        public string OfficeLocation { get; set; }

        public string EmployeeId { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string MobilePhone { get; set; }

        public IEnumerable<string> BusinessPhones { get; set; }
    }

    public class Group : DirectoryObject
    {
        public Group()
        {
            ODataType = "#microsoft.graph.group";
        }

        public string DisplayName { get; set; }
    }

    public class Application : DirectoryObject
    {
        public Application()
        {
            ODataType = "#microsoft.graph.application";
        }
    }

    // Chats

    public enum ChatType
    {
        OneOnOne,
        Group,
        Meeting
    }

    public class Chat : Entity
    {
        public Chat()
        {
            ODataType = "#microsoft.graph.chat";
        }

        public string Topic { get; set; }

        public ChatType? ChatType { get; set; }

        public ChatMembersCollectionPage Members { get; set; }

        public string WebUrl { get; set; }
    }

    public class ConversationMember : Entity
    {
        public ConversationMember()
        {
            ODataType = "#microsoft.graph.conversationMember";
        }

        /// <summary>"owner" for an owner of the chat.</summary>
        public IEnumerable<string> Roles { get; set; }

        public string DisplayName { get; set; }
    }

    public class AadUserConversationMember : ConversationMember
    {
        public AadUserConversationMember()
        {
            ODataType = "#microsoft.graph.aadUserConversationMember";
        }

        /// <summary>The Azure AD id of the user.</summary>
        public string UserId { get; set; }

        public string Email { get; set; }
    }

    // Online meetings

    [Stj.JsonConverter(typeof(Stj.JsonStringEnumConverter))]
    public enum OnlineMeetingRole
    {
        Attendee,
        Presenter,
        Producer,
        Coorganizer
    }

    public enum OnlineMeetingPresenters
    {
        Everyone,
        Organization,
        RoleIsPresenter,
        Organizer
    }

    /// <summary>The values of the setting "Features.MSTeams.OnlineMeetingDefaults.AllowMeetingChat".</summary>
    public enum MeetingChatMode
    {
        Enabled,
        Disabled,
        Limited
    }

    /// <summary>The values of the setting "Features.MSTeams.OnlineMeetingDefaults.LobbyBypassScope".</summary>
    public enum LobbyBypassScope
    {
        Organizer,
        Organization,
        OrganizationAndFederated,
        Everyone,
        Invited,
        OrganizationExcludingGuests
    }

    public class Identity
    {
        [Stj.JsonPropertyName("id")]
        public string Id { get; set; }

        [Stj.JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        /// <summary>Further properties such as "identityProvider" ("AAD" for a user of the tenant) and "tenantId".</summary>
        [JsonExtensionData]
        [Stj.JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class IdentitySet
    {
        [Stj.JsonPropertyName("user")]
        public Identity User { get; set; }
    }

    public class MeetingParticipantInfo
    {
        [Stj.JsonPropertyName("identity")]
        public IdentitySet Identity { get; set; }

        [Stj.JsonPropertyName("role")]
        public OnlineMeetingRole? Role { get; set; }

        [Stj.JsonPropertyName("upn")]
        public string Upn { get; set; }
    }

    public class MeetingParticipants
    {
        [Stj.JsonPropertyName("organizer")]
        public MeetingParticipantInfo Organizer { get; set; }

        [Stj.JsonPropertyName("attendees")]
        public IEnumerable<MeetingParticipantInfo> Attendees { get; set; }
    }

    public class LobbyBypassSettings
    {
        public LobbyBypassScope? Scope { get; set; }
    }

    public class OnlineMeeting : Entity
    {
        public OnlineMeeting()
        {
            ODataType = "#microsoft.graph.onlineMeeting";
        }

        [Stj.JsonPropertyName("subject")]
        public string Subject { get; set; }

        public DateTimeOffset? StartDateTime { get; set; }

        public DateTimeOffset? EndDateTime { get; set; }

        [Stj.JsonPropertyName("participants")]
        public MeetingParticipants Participants { get; set; }

        [Stj.JsonPropertyName("joinWebUrl")]
        public string JoinWebUrl { get; set; }

        public OnlineMeetingPresenters? AllowedPresenters { get; set; }

        public bool? AllowAttendeeToEnableCamera { get; set; }

        public bool? AllowAttendeeToEnableMic { get; set; }

        public MeetingChatMode? AllowMeetingChat { get; set; }

        public bool? AllowTeamworkReactions { get; set; }

        public bool? IsEntryExitAnnounced { get; set; }

        public LobbyBypassSettings LobbyBypassSettings { get; set; }

        public bool? RecordAutomatically { get; set; }
    }

    public class MeetingAttendanceReport : Entity
    {
        public MeetingAttendanceReport()
        {
            ODataType = "#microsoft.graph.meetingAttendanceReport";
        }

        public int? TotalParticipantCount { get; set; }

        public DateTimeOffset? MeetingStartDateTime { get; set; }

        public DateTimeOffset? MeetingEndDateTime { get; set; }
    }

    public class AttendanceRecord : Entity
    {
        public AttendanceRecord()
        {
            ODataType = "#microsoft.graph.attendanceRecord";
        }

        public string EmailAddress { get; set; }

        public string Role { get; set; }

        public int? TotalAttendanceInSeconds { get; set; }
    }
}
