// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x needs Microsoft.Graph.Core 2.x, which no registry here serves).
// Written from its callers in Veldabex: the model classes with the properties Veldabex reads and writes.
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// An object of Microsoft Graph with an id; <see cref="AdditionalData"/> holds the properties that have no member
    /// (e.g. "user@odata.bind", "members@delta", "@removed").
    /// </summary>
    public class Entity
    {
        public string Id { get; set; }

        public IDictionary<string, object> AdditionalData { get; set; }
    }

    // Directory (Azure AD)

    public class DirectoryObject : Entity
    {
    }

    public class User : DirectoryObject
    {
        public string DisplayName { get; set; }

        public string UserPrincipalName { get; set; }
    }

    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }
    }

    public class Application : DirectoryObject
    {
    }

    // Chats

    public enum ChatType
    {
        Group
    }

    public class Chat : Entity
    {
        public string Topic { get; set; }

        public ChatType? ChatType { get; set; }

        public ChatMembersCollectionPage Members { get; set; }

        public string WebUrl { get; set; }
    }

    public class ConversationMember : Entity
    {
        /// <summary>"owner" for an owner of the chat.</summary>
        public IEnumerable<string> Roles { get; set; }
    }

    public class AadUserConversationMember : ConversationMember
    {
        /// <summary>The Azure AD id of the user.</summary>
        public string UserId { get; set; }

        public string Email { get; set; }
    }

    // Online meetings

    public enum OnlineMeetingRole
    {
        Attendee,
        Presenter
    }

    public enum OnlineMeetingPresenters
    {
        Organizer,
        RoleIsPresenter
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
        public string Id { get; set; }

        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class IdentitySet
    {
        public Identity User { get; set; }
    }

    public class MeetingParticipantInfo
    {
        public IdentitySet Identity { get; set; }

        public OnlineMeetingRole? Role { get; set; }

        public string Upn { get; set; }
    }

    public class MeetingParticipants
    {
        public MeetingParticipantInfo Organizer { get; set; }

        public IEnumerable<MeetingParticipantInfo> Attendees { get; set; }
    }

    public class LobbyBypassSettings
    {
        public LobbyBypassScope? Scope { get; set; }
    }

    public class OnlineMeeting : Entity
    {
        public string Subject { get; set; }

        public DateTimeOffset? StartDateTime { get; set; }

        public DateTimeOffset? EndDateTime { get; set; }

        public MeetingParticipants Participants { get; set; }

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
        public int? TotalParticipantCount { get; set; }
    }

    public class AttendanceRecord : Entity
    {
    }
}
