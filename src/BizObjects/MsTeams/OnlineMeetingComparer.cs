using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Graph;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.MsTeams
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisible(true)]
    public static class OnlineMeetingComparer
    {
        /// <summary>
        /// The same person: the same Azure AD id when both participants have one, else the same user principal name (ignoring case).
        /// </summary>
        public static IEqualityComparer<MeetingParticipantInfo> ParticipantUpnAzureIdComparer
        {
            get { return _participantUpnAzureIdComparerInstance; }
        }

        /// <summary>
        /// The same meeting as far as an update of it goes: subject, start, end, the attendees with their roles (as a set),
        /// and the meeting options. An option that is not set on one side (MS Teams' own default) counts as no difference.
        /// </summary>
        public static IEqualityComparer<OnlineMeeting> MeetingUpdateComparer
        {
            get { return _meetingUpdateComparerInstance; }
        }

        private static readonly IEqualityComparer<MeetingParticipantInfo> _participantUpnAzureIdComparerInstance = new ParticipantUpnAzureIdEqualityComparer();

        private static readonly IEqualityComparer<MeetingParticipantInfo> _participantRoleComparerInstance = new ParticipantRoleEqualityComparer();

        private static readonly IEqualityComparer<OnlineMeeting> _meetingUpdateComparerInstance = new MeetingUpdateEqualityComparer();

        private sealed class ParticipantUpnAzureIdEqualityComparer : IEqualityComparer<MeetingParticipantInfo>
        {
            public bool Equals(MeetingParticipantInfo x, MeetingParticipantInfo y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;

                var azureIdX = CommonHelper.GetGuidNullable(x.Identity?.User?.Id);
                var azureIdY = CommonHelper.GetGuidNullable(y.Identity?.User?.Id);
                if (azureIdX.HasValue && azureIdY.HasValue)
                    return azureIdX.Value == azureIdY.Value;

                return !string.IsNullOrEmpty(x.Upn) && string.Equals(x.Upn, y.Upn, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(MeetingParticipantInfo obj)
            {
                // Participants match by Azure AD id or by user principal name, and one may have only the id, the other only the name:
                // no field is shared by all equal participants, so all hash alike.
                return 0;
            }
        }

        /// <summary>
        /// The same person (<see cref="ParticipantUpnAzureIdComparer"/>) in the same role.
        /// </summary>
        private sealed class ParticipantRoleEqualityComparer : IEqualityComparer<MeetingParticipantInfo>
        {
            public bool Equals(MeetingParticipantInfo x, MeetingParticipantInfo y)
            {
                return _participantUpnAzureIdComparerInstance.Equals(x, y) && (ReferenceEquals(x, y) || x.Role == y.Role);
            }

            public int GetHashCode(MeetingParticipantInfo obj)
            {
                return _participantUpnAzureIdComparerInstance.GetHashCode(obj);
            }
        }

        private sealed class MeetingUpdateEqualityComparer : IEqualityComparer<OnlineMeeting>
        {
            public bool Equals(OnlineMeeting x, OnlineMeeting y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                return ValueEquality.AreStringsEqual(x.Subject, y.Subject)
                    && ValueEquality.AreNullableDateTimeOffsetsEqual(x.StartDateTime, y.StartDateTime)
                    && ValueEquality.AreNullableDateTimeOffsetsEqual(x.EndDateTime, y.EndDateTime)
                    && ValueEquality.AreListsEqual(x.Participants?.Attendees, y.Participants?.Attendees, _participantRoleComparerInstance, ignoreOrder: true)
                    && AreOptionsEqual(x.AllowedPresenters, y.AllowedPresenters)
                    && AreOptionsEqual(x.AllowAttendeeToEnableCamera, y.AllowAttendeeToEnableCamera)
                    && AreOptionsEqual(x.AllowAttendeeToEnableMic, y.AllowAttendeeToEnableMic)
                    && AreOptionsEqual(x.AllowMeetingChat, y.AllowMeetingChat)
                    && AreOptionsEqual(x.AllowTeamworkReactions, y.AllowTeamworkReactions)
                    && AreOptionsEqual(x.IsEntryExitAnnounced, y.IsEntryExitAnnounced)
                    && AreOptionsEqual(x.LobbyBypassSettings?.Scope, y.LobbyBypassSettings?.Scope)
                    && AreOptionsEqual(x.RecordAutomatically, y.RecordAutomatically);
            }

            public int GetHashCode(OnlineMeeting obj)
            {
                // the options are left out: an option that is not set equals any value
                return HashUtilities.CombineHashCodes(HashUtilities.HashString(obj.Subject), obj.StartDateTime.GetHashCode(), obj.EndDateTime.GetHashCode());
            }

            private static bool AreOptionsEqual<T>(T? x, T? y) where T : struct
            {
                return !x.HasValue || !y.HasValue || x.Value.Equals(y.Value);
            }
        }
    }
}
