/*
 * Turns the raw text of the MS Teams online-meeting default settings into nullable values. Each
 * public method reads one setting name, without prefix, through the lookup given to the
 * constructor. Flag converts the yes/no settings, and Choice converts the Microsoft Graph enums
 * MeetingChatMode and LobbyBypassScope. Values are read again on every call and never cached. A
 * missing or unrecognised value comes back as null, so a caller can leave that meeting property
 * unset.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Graph;

namespace Veldabex.BizObjects.Configuration
{
    /// <summary>
    /// The defaults of the online meetings Veldabex creates in MS Teams (settings "Features.MSTeams.OnlineMeetingDefaults.*").
    /// A setting that is not set (or not valid) gives null: MS Teams' own default applies.
    /// </summary>
    [ComVisible(true)]
    public class MsTeamsOnlineMeetingDefaultSettings
    {
        private readonly Func<string, string> _getSetting;

        /// <param name="getSetting">Looks up a setting by its name below "Features.MSTeams.OnlineMeetingDefaults."; null when it is not set.</param>
        public MsTeamsOnlineMeetingDefaultSettings(Func<string, string> getSetting)
        {
            if (getSetting == null)
            {
                throw new ArgumentNullException(nameof(getSetting));
            }
            _getSetting = getSetting;
        }

        public bool? AllowAttendeeToEnableCamera()
        {
            return Flag("AllowAttendeeToEnableCamera");
        }

        public bool? AllowAttendeeToEnableMic()
        {
            return Flag("AllowAttendeeToEnableMic");
        }

        public MeetingChatMode? AllowMeetingChat()
        {
            return Choice<MeetingChatMode>("AllowMeetingChat");
        }

        public bool? AllowTeamworkReactions()
        {
            return Flag("AllowTeamworkReactions");
        }

        public bool? IsEntryExitAnnounced()
        {
            return Flag("IsEntryExitAnnounced");
        }

        public LobbyBypassScope? LobbyBypassScope()
        {
            return Choice<LobbyBypassScope>("LobbyBypassScope");
        }

        public bool? RecordAutomatically()
        {
            return Flag("RecordAutomatically");
        }

        /// <summary>
        /// After trimming, only 1/true/yes and 0/false/no are recognised, the words in any letter
        /// case. For example, " Yes " gives true and "FALSE" gives false, while "on", "2" or an
        /// empty or whitespace-only value gives null.
        /// </summary>
        private bool? Flag(string name)
        {
            var value = _getSetting(name)?.Trim();
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase) || value.Equals("no", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// With ignoreCase, Enum.TryParse also accepts numbers and comma lists, so IsDefined then
        /// rejects any result that is not a declared member. "99" parses to a value no member has
        /// and so gives null; a member name in any letter case gives that member.
        /// </summary>
        private T? Choice<T>(string name) where T : struct
        {
            var value = _getSetting(name)?.Trim();
            T result;
            if (string.IsNullOrEmpty(value) || !Enum.TryParse(value, true, out result) || !Enum.IsDefined(typeof(T), result))
            {
                return null;
            }
            return result;
        }
    }
}
