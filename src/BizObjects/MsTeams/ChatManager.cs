/*
 * Creates, reads, renames and deletes Microsoft Teams group chats through the Microsoft Graph SDK,
 * and keeps their membership in step with database target groups. The Graph methods each get a
 * client from GetAppClient, and most of them address the chat under the technical user named by
 * settings.TechnicalUserId(). TrySynchWithMSTeams drives the whole flow: it creates missing chats
 * through a validator, then reconciles each chat's members and gathers every failure into one
 * `<br>`-separated message. ChangeChatParticipants reads members through GetChatMembers, works out
 * removals and additions by user ID or by email, applies them one at a time, and then re-reads the
 * membership. On failure some methods throw, while others log and return a failed Result, null or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Configuration;
using Dapper;
using Microsoft.Graph;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using log4net;
using Veldabex.DataAccess;
using Veldabex.BizObjects.MsTeams.Chat;
using Newtonsoft.Json;
using Veldabex.Core;

namespace Veldabex.BizObjects.MsTeams
{
    [ComVisible(true)]
    public class ChatManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChatManager));
        /// <summary>
        /// Sends the Graph "Prefer: include-unknown-enum-members" request header. This shared
        /// instance is passed to most requests so that responses may carry enum values the SDK does
        /// not declare.
        /// </summary>
        private static HeaderOption HeaderIncludeUnknownEnumMembers = new HeaderOption("Prefer", "include-unknown-enum-members");

        /// <summary>
        /// Creates a group chat with the given topic whose only initial member is the technical
        /// user, as owner. A null client throws instead of returning a Result, and Graph errors are
        /// logged and rethrown unchanged to the caller.
        /// </summary>
        public static async Task<Microsoft.Graph.Chat> CreateChat(MSTeamsSettings settings, string title)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException("Failed to get valid graph client.");
            }

            var chatParticipants = new ChatMembersCollectionPage
            {
                new AadUserConversationMember
                {
                    Roles = new List<string>()
                    {
                        "owner"
                    },
                    UserId = settings.TechnicalUserId(),
                    AdditionalData = new Dictionary<string, object>
                    {
                        { "user@odata.bind" , @"https://graph.microsoft.com/v1.0/users('" + settings.TechnicalUserId() + "')"}
                    }
                }
            };

            try
            {
                var chat = new Microsoft.Graph.Chat
                {
                    Topic = title,
                    ChatType = ChatType.Group,
                    Members = chatParticipants
                };

                var newChatResult = await graphClient.Chats
                .Request(HeaderIncludeUnknownEnumMembers)
                .AddAsync(chat);

                return newChatResult;
            }
            catch(Exception ex)
            {
                Log.Error("Failed to create chat", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns one member per distinct user found in any of the given target groups, reading
        /// only contact type 1 with a non-null email. IsOwner is always false, and AzureAdId may be
        /// null because of the LEFT JOIN. An empty id list gives an empty table-valued parameter,
        /// so no rows and an empty list come back.
        /// </summary>
        public static List<AadUserConversationMember> GetPossibleAttendees(List<int> targetGroupIds)
        {
            // Packs the ids into a single-column "id" table of SQL type dbo.typeIntList so the IN
            // clause can read them as @targetGroupIds.
            var targetGroupIdsParam = DbUtil.ConvertToDataTable(targetGroupIds, "id").AsTableValuedParameter("dbo.typeIntList");
            string sql = $@"
SELECT DISTINCT
    uc.user_id AS VeldabexId,
    uc.email AS UserPrincipalName,
    er.azureAD_id AS AzureAdId,
    CAST(0 AS BIT) AS IsOwner
FROM
    tblUsersContacts AS uc
    JOIN tblUsersTargetGroups AS utg ON utg.UserCn = uc.user_id
    LEFT JOIN tblUserExternalReferences AS er ON er.user_id = uc.user_id
WHERE
    uc.contactType_id = 1
    AND uc.email IS NOT NULL -- this is used as ID for the ConversationMember so it has to have a value
    AND utg.targetGroup_id in (SELECT * FROM @targetGroupIds)
";
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // The query is buffered (the true argument), so every row is read before the
                // connection is disposed. Each ChatAttendee row is then turned into a Graph member
                // by GetChatParticipantInfo.
                return connection
                    .Query<ChatAttendee>(sql, new { targetGroupIds = targetGroupIdsParam }, null, true, Database.CommandTimeout)
                    .Select(a => a.GetChatParticipantInfo())
                    .ToList();
            }
        }
        /// <summary>
        /// Processes chats in list order and never stops early. A failure in one chat is recorded
        /// and the loop moves on, so a Fail result can still follow successful changes to other
        /// chats.
        /// </summary>
        public Result TrySynchWithMSTeams(AppUser syncAdmin, List<ChatModel> veldabexChats)
        {
            // Creation errors are grouped by error text, ignoring case. Two chats that fail with
            // the same message therefore share one heading in the final output.
            var errorMessages = new Dictionary<string, List<string>>(StringComparer.CurrentCultureIgnoreCase);
            var chatValidator = new MsTeamsChatValidator();
            var genericErrorMessage = string.Empty;

            foreach (var veldabexChat in veldabexChats)
            {
                // A chat without a Teams id is created first. On success the new id and web URL
                // are written back into the caller's ChatModel, so the member step below uses the
                // new id.
                if (string.IsNullOrEmpty(veldabexChat.TeamsChatId))
                {
                    var chatCreationResult = chatValidator.TryCreatingChat(syncAdmin, veldabexChat.Title);
                    if (chatCreationResult.Failure)
                    {
                        if (!errorMessages.ContainsKey(chatCreationResult.Error))
                        {
                            errorMessages.Add(chatCreationResult.Error, new List<string> { veldabexChat.Title });
                        }
                        else
                        {
                            errorMessages[chatCreationResult.Error].Add(veldabexChat.Title);
                        }
                    }
                    else
                    {
                        veldabexChat.TeamsChatId = chatCreationResult.Value.Id;
                        veldabexChat.WebURL = chatCreationResult.Value.WebUrl;
                    }
                }
                
                // A member-change failure is added to the message at once and skips the
                // participant log for that chat.
                if (!chatValidator.TryChangingChatMembers(syncAdmin, veldabexChat.TeamsChatId, veldabexChat.AssignedTargetGroups, out var currentParticipants, out var changeResultMessage))
                {
                    genericErrorMessage += (CreateErrorMessage(changeResultMessage, new List<string> { veldabexChat.Title }));
                    continue;
                }

                // Lists every participant the validator returned, writing an empty string in place
                // of any null Azure AD id or email.
                var teamsAttendees = string.Join("; ", currentParticipants.Select(a => $"AzureAdId:'{a.AzureAdId?.ToString() ?? string.Empty}' - e-mail:'{a.UserPrincipalName ?? string.Empty}'"));
                Log.Info($"Following users were added to chat with id '{veldabexChat.TeamsChatId}' : {teamsAttendees}");
            }

            // Grouped creation errors are appended after all member-change errors. Example: chats
            // "A" and "B" both fail with "Quota", giving "Quota<br>A<br>B".
            foreach (var error in errorMessages)
            {
                genericErrorMessage += (CreateErrorMessage(error.Key, error.Value));
            }

            // Any non-empty accumulated text means at least one chat failed somewhere.
            if (genericErrorMessage.Length > 0)
            {
                return Result.Fail(genericErrorMessage);
            }
            
            return Result.Ok();
        }


        /// <summary>
        /// Puts the title first, then the names, all separated by `&lt;br&gt;`, and returns an
        /// empty string for an empty name list. Consecutive messages are concatenated with no
        /// separator between them, so "X&lt;br&gt;A" followed by "Y&lt;br&gt;B" becomes
        /// "X&lt;br&gt;AY&lt;br&gt;B".
        /// </summary>
        private string CreateErrorMessage(string messsageTitle, List<string> names)
        {
            if (names.Count > 0)
            {
                return $"{messsageTitle }<br>{ string.Join("<br>", names)}";
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds a new caching factory around a GraphServiceClientFactory for these settings on
        /// every call and returns its client. Callers treat a null result as a failure.
        /// </summary>
        private static GraphServiceClient GetAppClient(MSTeamsSettings settings)
        {
            var factory = new CachedGraphServiceClientFactory(
                new GraphServiceClientFactory(settings)
                );
            return factory.GetGraphServiceClient();
        }

        /// <summary>
        /// Reconciles a chat's members with proposedParticipants. Argument errors throw, while a
        /// missing client, a failed member read or any later exception becomes a failed Result.
        /// With keepOwner set, current owners are never removed, even when they are not proposed.
        /// </summary>
        public static async Task<Result<ChatParticipantChangeResult>> ChangeChatParticipants(MSTeamsSettings settings, string teamsChatId, IEnumerable<AadUserConversationMember> proposedParticipants, bool keepOwner = true)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            if (string.IsNullOrEmpty(teamsChatId))
                throw new ArgumentNullException(nameof(teamsChatId));

            if (proposedParticipants == null)
                throw new ArgumentNullException(nameof(proposedParticipants));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                return Result.Fail<ChatParticipantChangeResult>("Failed to retrieve GraphServiceClient");
            }

            var result = new ChatParticipantChangeResult();

            try
            {
                var currentChatMembersResult = await GetChatMembers(settings, teamsChatId);
                if (!currentChatMembersResult.Success)
                {
                    return Result.Fail<ChatParticipantChangeResult>($"Failed to retrieve chat members for chatId '{teamsChatId}'");
                }

                var currentChatParticipants = currentChatMembersResult.Value;


                // Removal candidates are current members (owners excluded when keepOwner is set),
                // minus proposed members matched by user ID, minus email-only proposals matched by
                // the email comparer. Example: current {owner T, U1, U2} with proposed {U1}
                // deletes only U2.
                var participantUserIdsToDelete = currentChatParticipants
                    .Where(m => !keepOwner || !m.Roles.Contains("owner"))
                    .ToList()
                    .Except(proposedParticipants, ChatMemberComparer.UserIdComparer)
                    .Except(proposedParticipants.Where(p => string.IsNullOrEmpty(p.UserId)), ChatMemberComparer.EmailComparer);

                // Additions are proposals with a user ID that no current member matches by ID,
                // plus email-only proposals that no current member matches by email. Except yields
                // distinct items, so a proposal repeated under one comparer is added once.
                var participantUserIdsToAdd = proposedParticipants
                    .Where(p => !string.IsNullOrEmpty(p.UserId))
                    .Except(currentChatParticipants, ChatMemberComparer.UserIdComparer)
                    .Union(proposedParticipants
                        .Where(p => string.IsNullOrEmpty(p.UserId))
                        .Except(currentChatParticipants, ChatMemberComparer.EmailComparer)
                );

                // Deletes by the membership Id, not by UserId. A failed delete is only logged, so
                // the chat can end up partly changed, and only successful removals are recorded.
                foreach (var participant in participantUserIdsToDelete)
                {
                    try
                    {
                        await graphClient.Chats[teamsChatId].Members[participant.Id]
                            .Request(HeaderIncludeUnknownEnumMembers)
                            .DeleteAsync();

                        Log.InfoFormat("For teams chat ID '{0}' removed member: {1}", teamsChatId, JsonConvert.SerializeObject(participant));
                        result.RemovedParticipants.Add(participant);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Exception occurred when attempting to remove chat member: {JsonConvert.SerializeObject(participant)}", ex);
                    }
                }

                // Each add is tried on its own like the deletes above. Only members Graph accepted
                // go into AddedParticipants.
                foreach (var participant in participantUserIdsToAdd)
                {
                    try
                    {
                        await graphClient.Chats[teamsChatId].Members
                        .Request(HeaderIncludeUnknownEnumMembers)
                        .AddAsync(participant);

                        Log.InfoFormat("For teams chat ID '{0}' added member: {1}", teamsChatId, JsonConvert.SerializeObject(participant));
                        result.AddedParticipants.Add(participant);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Exception occurred when attempting to add chat member: {JsonConvert.SerializeObject(participant)}", ex);
                    }
                }

                // Re-reads the membership after all changes so that CurrentParticipants shows what
                // Graph now holds, including any adds or deletes that failed. Unlike the other
                // requests, this one sends no Prefer header.
                var chatMembers = await graphClient
                    .Users[settings.TechnicalUserId()]
                    .Chats[teamsChatId]
                    .Members
                    .Request()
                    .GetAsync();

                result.CurrentParticipants.AddRange(chatMembers.OfType<AadUserConversationMember>());


                return Result.Ok(result);
            }
            catch (Exception ex)
            {
                var message = "Failed to change chat participants";
                Log.Error(message, ex);
                return Result.Fail<ChatParticipantChangeResult>(message + ": " + ex.Message);
            }
        }

        /// <summary>
        /// A null or empty chatId and a missing client both throw. A Graph exception or a null
        /// response is logged and returned as a failed Result without the exception text.
        /// </summary>
        public static async Task<Result<List<AadUserConversationMember>>> GetChatMembers(MSTeamsSettings settings, string chatId)
        {
            if (string.IsNullOrEmpty(chatId))
                throw new ArgumentException($"'{nameof(chatId)}' cannot be null or empty.", nameof(chatId));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException("Failed to acquire graph client.");
            }

            try
            {
                var chatMembers = await graphClient.Users[settings.TechnicalUserId()].Chats[chatId].Members
                    .Request(HeaderIncludeUnknownEnumMembers)
                    .GetAsync();

                if (chatMembers == null)
                {
                    throw new Exception($"Failed to retrieve chat members when searching with chatId '{chatId}'");
                }

                // Keeps only Azure AD user members and drops any other member type.
                return Result.Ok(chatMembers.OfType<AadUserConversationMember>().ToList());
            }
            catch (Exception ex)
            {
                var message = "Exception occurred when trying to retrieve chat members for chat '" + (chatId ?? "<null>") + "': ";
                Log.Error(message, ex);
                return Result.Fail<List<AadUserConversationMember>>(message);
            }
        }

        /// <summary>
        /// Reads one chat under the technical user. On failure it logs the "found 0 chats" text
        /// plus the exception, whatever the cause, and returns a failed Result holding a null chat.
        /// </summary>
        public static async Task<Result<Microsoft.Graph.Chat>> GetChat(MSTeamsSettings settings, string chatId)
        {
            if (string.IsNullOrEmpty(chatId))
                throw new ArgumentException($"'{nameof(chatId)}' cannot be null or empty.", nameof(chatId));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException(@"Graph has not been initialized for " +
                    "app-only auth");
            }

            try
            {
                var chat = await graphClient.Users[settings.TechnicalUserId()].Chats[chatId]
                .Request(HeaderIncludeUnknownEnumMembers)
                .GetAsync();

                if (chat == null)
                {
                    throw new Exception($"Found 0 chats and expected exactly 1 when searching with chatId '{chatId}'");
                }

                return Result.Ok(chat);
            }
            catch (Exception ex)
            {
                Log.Error($"Found 0 chats and expected exactly 1 when searching with chatId '{chatId}'" + ex);
                return Result.Fail<Microsoft.Graph.Chat>((Microsoft.Graph.Chat)null);
            }
        }

        /// <summary>
        /// Returns false when GetChat fails or the delete throws, and true only after Graph accepts
        /// the delete. The delete targets the id Graph returned for the chat that was read.
        /// </summary>
        public static async Task<bool> DeleteChat(MSTeamsSettings settings, string chatId)
        {
            if (string.IsNullOrEmpty(chatId))
                throw new ArgumentException($"'{nameof(chatId)}' cannot be null or empty.", nameof(chatId));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException(@"Graph has not been initialized for app-only auth");
            }

            try
            {
                var chat = await GetChat(settings, chatId);
                if (!chat.Success)
                {
                    return false;
                }

                await graphClient.Users[settings.TechnicalUserId()].Chats[chat.Value.Id]
                .Request(HeaderIncludeUnknownEnumMembers)
                .DeleteAsync();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting chat " + ex);
                return false;
            }
        }

        /// <summary>
        /// Returns members of every type, not only Azure AD users, and sends no Prefer header. Any
        /// exception is logged and turns into null, so callers must check for null as well as for
        /// an empty list.
        /// </summary>
        public static async Task<List<ConversationMember>> GetChatParticipants(MSTeamsSettings settings, string chatId)
        {
            if (string.IsNullOrEmpty(chatId))
                throw new ArgumentException($"'{nameof(chatId)}' cannot be null or empty.", nameof(chatId));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException(@"Graph has not been initialized for " +
                    "app-only auth");
            }

            try
            {
                var chatMembers = await graphClient.Users[settings.TechnicalUserId()].Chats[chatId].Members
                .Request()
                .GetAsync();

                return chatMembers.ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting chat members" + ex);
                return null;
            }
        }

        /// <summary>
        /// Sends a chat object with only Topic set, so only the title is changed. Unlike the read
        /// methods, it addresses the chat at top-level Chats rather than under the technical user,
        /// and returns null on any exception.
        /// </summary>
        public static async Task<Microsoft.Graph.Chat> UpdateChat(MSTeamsSettings settings, string chatId, string title)
        {
            if (string.IsNullOrEmpty(chatId))
                throw new ArgumentException($"'{nameof(chatId)}' cannot be null or empty.", nameof(chatId));

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException(@"Graph has not been initialized for " +
                    "app-only auth");
            }
            try
            {
                var chat = new Microsoft.Graph.Chat
                {
                    Topic = title
                };

                var result = await graphClient.Chats[chatId]
                    .Request(HeaderIncludeUnknownEnumMembers)
                    .UpdateAsync(chat);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("Error updating chat" + ex);
                return null;
            }
        }

    }
    
}
