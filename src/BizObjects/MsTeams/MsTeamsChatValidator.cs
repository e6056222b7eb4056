/*
 * Runs ChatManager's async chat operations (create, update, change members) as blocking calls and
 * takes the MS Teams settings from the acting user's VeldabexSettings. Exceptions and unexpected
 * results become Result failures, or false plus an error string, and each one is logged. Changing
 * members looks up the given user ids with BOUser.GetUsers and converts the returned ids to AAD
 * conversation members. Members with neither email nor user id are dropped, and the rest go to
 * ChatManager. Only those found again in the returned participant list are mapped back as
 * ChatAttendee entries.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Veldabex.Core;

namespace Veldabex.BizObjects.MsTeams
{
    [ComVisible(true)]
    public class MsTeamsChatValidator
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MsTeamsChatValidator));

        public Result<Microsoft.Graph.Chat> TryCreatingChat(AppUser currentUser, string title)
        {
            Microsoft.Graph.Chat chat;
            string failString;

            try
            {
                // Task.Run plus Result blocks until the async call finishes. An error surfaces as
                // an AggregateException, so ex.Message in the failure text is the wrapper's
                // message, not the inner one.
                chat = Task.Run(async () => await ChatManager.CreateChat(currentUser.VeldabexSettings.Features.MSTeams, title)).Result;
            }
            catch (Exception ex)
            {
                failString = $"Exception occurred when creating chat";
                Log.Error(failString, ex);
                return Result.Fail<Microsoft.Graph.Chat>($"{failString}: {ex.Message}");
            }

            // A null chat with no exception still counts as a failure.
            if (chat != null)
            {
                return Result.Ok(chat);
            }

            failString = $"Call to create chat returned a null chat object.";
            Log.Error(failString);

            return Result.Fail<Microsoft.Graph.Chat>(failString);
        }

        public bool TryChangingChatMembers(AppUser currentUser, string teamsChatId, IEnumerable<int> tgsIds, out List<ChatAttendee> updatedAttendees, out string error)
        {
            updatedAttendees = new List<ChatAttendee>();
            error = string.Empty;

            // Checked before the try block, so this exception reaches the caller instead of
            // becoming a false return.
            if (string.IsNullOrEmpty(teamsChatId))
            {
                throw new ArgumentException(nameof(teamsChatId));
            }

            try
            {
                var attendeeIdsToConvert = new List<int>();
                var totalCount = 0;

                // Get the users from our database
                DataTable tgsUsersTable = Veldabex.BizObjects.BOUser.GetUsers(
                    currentUser.MandantId,
                    currentUser,
                    Veldabex.BizObjects.BOUser.SortSpec.EmailAsc,
                    1,
                    int.MaxValue,
                    null,
                    tgsIds.ToList(),
                    null,
                    null,
                    null,
                    ref totalCount,
                    null);

                // Only ids of rows that GetUsers actually returned are converted, so unknown ids
                // drop out. If tgsIds is empty, any returned rows are ignored and an empty member
                // set is sent. A null tgsIds throws at ToList, and the outer catch turns that into
                // false.
                if (tgsIds.Any())
                {
                    attendeeIdsToConvert.AddRange(tgsUsersTable.AsEnumerable().Select(u => u.Field<int>("user_id")));
                }

                Dictionary<int, Microsoft.Graph.AadUserConversationMember> eligibleParticipantsByVeldabexId = 
                    ChatAttendee.ConvertUsersToParticipants(attendeeIdsToConvert);

                // Keeps a member if it has an Email or a UserId. Example: {5: Email "a@x", UserId
                // null} stays, while {6: both empty} and a null value are dropped.
                Dictionary<int, Microsoft.Graph.AadUserConversationMember>  eligibleAttendees = eligibleParticipantsByVeldabexId
                    .Where(pair => pair.Value != null && (!string.IsNullOrEmpty(pair.Value.Email) || !string.IsNullOrEmpty(pair.Value.UserId)))
                    .ToDictionary(pair => pair.Key, pair => pair.Value);

                // send them to our teams lib
                Result<Chat.ChatParticipantChangeResult> result = null;
                try
                {
                    // An exception from the Teams call gives false with a fixed message. The
                    // details go only to the log.
                    result = Task.Run(async () => await ChatManager.ChangeChatParticipants(currentUser.VeldabexSettings.Features.MSTeams, teamsChatId, eligibleAttendees.Values, keepOwner: true)).Result;
                }
                catch (Exception ex)
                {
                    error = "Exception: MS Teams chat update failed while trying to modify user(s) in Members";
                    Log.Error(error, ex);
                    return false;
                }

                if (!result.Success)
                {
                    // Lists every submitted member as "UserId - Email", joined with "; ".
                    error = "Chat participant update failed while trying to update users " + string.Join("; ", eligibleAttendees.Values.Select(e => $"{e.UserId ?? string.Empty} - {e.Email}"));
                    Log.Error(error);
                    return false;
                }

                // convert result to our updated attendee list
                foreach (var pair in eligibleAttendees)
                {
                    // Matching uses the email only, compared case-insensitively through ToLower.
                    // Members with just a UserId are never added to updatedAttendees. If two
                    // returned participants share an email, SingleOrDefault throws, and the outer
                    // catch returns false.
                    var resultParticipant = result.Value.CurrentParticipants.SingleOrDefault(a => !string.IsNullOrEmpty(pair.Value.Email) && a.Email.ToLower() == pair.Value.Email.ToLower());

                    if (resultParticipant != null)
                    {
                        // new Guid throws if UserId is not a GUID string, and the outer catch then
                        // returns false.
                        updatedAttendees.Add(new ChatAttendee()
                        {
                            VeldabexId = pair.Key,
                            AzureAdId = !string.IsNullOrEmpty(pair.Value.UserId) ? (Guid?)new Guid(pair.Value.UserId) : null,
                            UserPrincipalName = pair.Value.Email
                        });
                    }
                }

                // Returns true even when no submitted member was matched and updatedAttendees is
                // empty.
                return true;
            }
            catch (Exception e)
            {
                error = "Exception occurred when trying to change attendees";
                Log.Error(error, e);
                return false;
            }
        }

        public Result TryUpdatingChat(AppUser publishingUser, string chatId, string title)
        {
            Microsoft.Graph.Chat chat;
            try
            {
                chat = Task.Run(async () => await ChatManager.UpdateChat(publishingUser.VeldabexSettings.Features.MSTeams, chatId, title)).Result;
            }
            catch (Exception ex)
            {
                string failString = $"Failed to update chat '{chatId}'";
                Log.Error($"{failString}", ex);
                return Result.Fail($"{failString}: {ex.Message}");
            }

            // The update succeeds only if the returned Topic equals the requested title exactly
            // (ordinal, case-sensitive).
            if (chat.Topic != title)
            {
                return Result.Fail($"Despite successful update returned title '{chat.Topic}' does not match desired title '{title}'");
            }

            return Result.Ok();
        }
    }
}
