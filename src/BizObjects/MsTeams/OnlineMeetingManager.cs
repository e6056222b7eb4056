/*
 * Manages Microsoft Teams online meetings through the Graph SDK, all owned by one technical user:
 * it creates, updates and deletes them, changes their attendees and reads their attendance
 * reports. Existing meetings are always found by join URL through GetMeetingForJoinWebUrl, which
 * requires exactly one match. Create and update build the desired meeting from a training event.
 * CreateMeetingFromTrainingEvent merges attendees from GetAttendees with trainers as presenters,
 * and SetMeetingDefaults applies the configured policies. The meeting is then sent through the
 * SDK, and UpdateMeetingAttendees rewrites the attendee list with a hand-built PATCH. Each
 * operation gets its client from GetAppClient.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Dapper;
using log4net;
using Microsoft.Graph;
using Veldabex.BizObjects.Configuration;
using Veldabex.Core;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.MsTeams
{
    /// <summary>
    /// Class containing methods to create, update or delete online meetings via MS Teams.
    /// </summary>
    [ComVisible(true)]
    public class OnlineMeetingManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OnlineMeetingManager));
        /// <summary>
        /// Default level of enum support for API calls with many settings.
        /// </summary>
        private static HeaderOption HeaderIncludeUnknownEnumMembers = new HeaderOption("Prefer", "include-unknown-enum-members");

        /// <summary>
        /// Creates the meeting under the technical user and returns its join URL, which is the key
        /// the other methods here use to find it again. Creation and the attendee PATCH are two
        /// separate calls. If the PATCH fails, the exception is logged and rethrown, but the
        /// meeting already exists in Teams without its attendee list.
        /// </summary>
        public static async Task<string> CreateOnlineMeeting(MSTeamsSettings settings, TrainingEventModel trainingEvent)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            if (trainingEvent == null)
            {
                throw new ArgumentNullException(nameof(trainingEvent));
            }

            var graphClient = GetAppClient(settings);
            // A null client cannot issue any request, so it is reported at once rather than
            // failing later inside the try block.
            if (graphClient == null)
            {
                throw new NullReferenceException("Graph has not been initialized for app-only auth");
            }

            try
            {
                // The default includeAttendees of true guarantees that Participants is set, so the
                // Organizer assignment below cannot hit a null Participants.
                var newMeeting = CreateMeetingFromTrainingEvent(trainingEvent, settings.OnlineMeetingDefaults);
                newMeeting.Participants.Organizer = new MeetingParticipantInfo()
                {
                    Identity = new IdentitySet()
                    {
                        User = new Identity()
                        {
                            Id = settings.TechnicalUserId()
                        }
                    }
                };
                // The same collection builder is used for the POST and then indexed by the new
                // meeting's Id, which gives the resource URL for the attendee PATCH.
                var meetings = graphClient.Users[settings.TechnicalUserId()].OnlineMeetings;
                var addedMeeting = await meetings.Request().AddAsync(newMeeting);

                // This graph SDK does not set attendees nor roles on attendees. Do this as a post-step to the creation.
                var creationRequest = meetings[addedMeeting.Id].Request();
                // Sends the locally built attendee list, including presenter roles, not whatever
                // the creation response returned.
                await UpdateMeetingAttendees(graphClient, creationRequest.RequestUrl, newMeeting.Participants.Attendees);

                return addedMeeting.JoinWebUrl;
            }
            catch(Exception e)
            {
                Log.Error($"Failed to create online meeting", e);
                throw;
            }
        }

        /// <summary>
        /// Brings an existing meeting in line with the training event. A meeting that cannot be
        /// found is a Fail result rather than an exception. An unchanged meeting is an Ok with a
        /// message and no write. Otherwise the Graph update and the attendee PATCH are both sent.
        /// An exception from either goes through the re-check in the catch block.
        /// </summary>
        public static async Task<Result> UpdateOnlineMeeting(MSTeamsSettings settings, TrainingEventModel trainingEvent)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (trainingEvent == null)
            {
                throw new ArgumentNullException(nameof(trainingEvent));
            }

            // ExternalLink holds the join URL that the lookup filters on. Rejecting it here gives
            // a clearer error than the lookup's own argument check.
            if (string.IsNullOrEmpty(trainingEvent.ExternalLink))
            {
                throw new ArgumentOutOfRangeException(nameof(trainingEvent),
                    $"Null or empty {nameof(trainingEvent.ExternalLink)} in the training event model.");
            }

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException("Graph has not been initialized for app-only auth");
            }

            // Both are declared outside the try so that the catch block can tell whether the
            // lookup and the build finished before the failure. The re-check below runs only in
            // that case.
            OnlineMeeting existingMeeting = null;
            OnlineMeeting newMeeting = null;
            try
            {
                var findMeeting = await GetMeetingForJoinWebUrl(settings, trainingEvent.ExternalLink);
                if (!findMeeting.Success)
                {
                    return Result.Fail($"Failed to find meeting to update with link {trainingEvent.ExternalLink}");
                }
                existingMeeting = findMeeting.Value;
                newMeeting = CreateMeetingFromTrainingEvent(trainingEvent, settings.OnlineMeetingDefaults);


                // Update method does not have a result that indicates if the update succeeded, so do a lookup and then compare the objects.
                if (OnlineMeetingComparer.MeetingUpdateComparer.Equals(existingMeeting, newMeeting))
                {
                    return Result.Ok("Update for online meeting skipped as no change was detected.");
                }

                // Currently there is a bug in the graph SDK where it serializes a meeting differently on creation and update. Make a copy with inconsistent properties removed.
                var updateRequest = graphClient.Users[settings.TechnicalUserId()].OnlineMeetings[existingMeeting.Id].Request();
                // The copy carries only the times, subject and attendees, with the default
                // policies re-applied from settings.
                var updateSafeMeeting = CreateMeetingSafeForUpdate(newMeeting, settings.OnlineMeetingDefaults);
                var updateResult = await updateRequest.UpdateAsync(updateSafeMeeting);
                
                // This graph SDK does not set attendees nor roles on attendees. Do this as a post-step to the creation.
                await UpdateMeetingAttendees(graphClient, updateRequest.RequestUrl, updateSafeMeeting.Participants.Attendees);

                // Ok only after both the SDK update and the attendee PATCH have returned.
                return Result.Ok();
            }
            catch (Exception e)
            {
                Log.Error($"Exception thrown during update of online meeting", e);
                
                // Sometimes the update succeeds with real data but throws an exception. Re-lookup the meeting and compare before failing this call.
                if (existingMeeting != null && newMeeting != null)
                {
                    // Re-reads the meeting. If it now matches the desired state, the failed call
                    // is treated as a success. Example: the update throws but the re-read shows
                    // the new subject and attendees, so the result is Ok with a message. The
                    // exception is that a presenter is present whose identityProvider entry exists
                    // and is not "AAD"; then the meeting is rolled back and the result is Fail. A
                    // presenter without that key does not trigger the rollback.
                    try
                    {
                        var lookupPostUpdate = await GetMeetingForJoinWebUrl(settings, trainingEvent.ExternalLink);
                        if (lookupPostUpdate.Success && OnlineMeetingComparer.MeetingUpdateComparer.Equals(lookupPostUpdate.Value, newMeeting))
                        {
                            // There is an issue with this wrap-around about non-AAD users, completely roll back the entire update
                            if (lookupPostUpdate.Value.Participants.Attendees.Any(
                                    p => 
                                        p.Role == OnlineMeetingRole.Presenter 
                                        && p.Identity.User.AdditionalData.ContainsKey("identityProvider") 
                                        && p.Identity.User.AdditionalData["identityProvider"].ToString() != "AAD"
                                ))
                            {
                                // The rollback writes back the meeting as it was fetched before
                                // the update, through the same safe copy. Its policy fields
                                // therefore come from the current defaults, not from the old
                                // meeting.
                                await graphClient.Users[settings.TechnicalUserId()].OnlineMeetings[existingMeeting.Id].Request().UpdateAsync(CreateMeetingSafeForUpdate(existingMeeting, settings.OnlineMeetingDefaults));
                                return Result.Fail("Rolled back due to non AAD trainers");
                            }

                            return Result.Ok(
                                $"Exception was thrown on update call, but relevant meeting properties were updated.");
                        }
                    }
                    catch (Exception retryException)
                    {
                        // When the re-check itself throws, that exception is the one rethrown, not
                        // the original update failure.
                        Log.Error($"Failed to update online meeting on retry", retryException);
                        throw;
                    }
                }

                // Reached when the failure came before the lookup and build finished, when the
                // re-read failed, or when the meeting still differs. The original exception
                // propagates.
                throw;
            }
        }

        /// <summary>
        /// Adds participants, matched by UPN or Azure id; see ChangeMeetingParticipants.
        /// </summary>
        public static async Task<Result<List<MeetingParticipantInfo>>> AddMeetingParticipants(
            MSTeamsSettings settings,
            string joinWebUrl,
            IEnumerable<MeetingParticipantInfo> newParticipants)
        {
            return await ChangeMeetingParticipants(settings, joinWebUrl, newParticipants, doAddRecipients: true);
        }

        /// <summary>
        /// Removes participants, matched by UPN or Azure id; see ChangeMeetingParticipants.
        /// </summary>
        public static async Task<Result<List<MeetingParticipantInfo>>> RemoveMeetingParticipants(
            MSTeamsSettings settings,
            string joinWebUrl,
            IEnumerable<MeetingParticipantInfo> participantsToRemove)
        {
            return await ChangeMeetingParticipants(settings, joinWebUrl, participantsToRemove, doAddRecipients: false);
        }

        /// <summary>
        /// Computes the new attendee list by set union or difference under the UPN/Azure-id
        /// comparer. Example: 3 existing attendees plus 2 new ones, one of which is already
        /// present, gives 4 expected, so an update is sent. Removing only people who are not in the
        /// meeting leaves the count at 3, so the existing list is returned with no write.
        /// </summary>
        public static async Task<Result<List<MeetingParticipantInfo>>> ChangeMeetingParticipants(
            MSTeamsSettings settings,
            string joinWebUrl,
            IEnumerable<MeetingParticipantInfo> participants,
            bool doAddRecipients)
        {
            if (settings == null ) { throw new ArgumentNullException(nameof(settings));} 
            // An empty URL is also reported as ArgumentNullException here, unlike
            // DeleteOnlineMeeting, which uses ArgumentException.
            if (string.IsNullOrEmpty(joinWebUrl)) { throw new ArgumentNullException(nameof(joinWebUrl));}
            if (participants == null) { throw new ArgumentNullException(nameof(participants));}

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException("Graph has not been initialized for app-only auth");
            }

            try
            {
                var lookupResult = await GetMeetingForJoinWebUrl(settings, joinWebUrl);
                if (!lookupResult.Success)
                {
                    return Result.Fail<List<MeetingParticipantInfo>>(
                        $"Failed to find meeting for JoinWebUrl '{joinWebUrl}'");
                }

                var existingMeeting = lookupResult.Value;
                // Materialized once, so the count comparison and the set operations see the same
                // snapshot.
                var existingAttendees = existingMeeting.Participants.Attendees.ToList();

                List<MeetingParticipantInfo> expectedAttendees;
                if (doAddRecipients)
                {
                    // LINQ Union and Except also drop comparer-equal duplicates inside the
                    // existing list itself. The count can therefore shrink even when the given
                    // participants change nothing.
                    expectedAttendees = existingAttendees
                        .Union(participants, OnlineMeetingComparer.ParticipantUpnAzureIdComparer).ToList();
                }
                else
                {
                    expectedAttendees = existingAttendees
                        .Except(participants, OnlineMeetingComparer.ParticipantUpnAzureIdComparer).ToList();
                }

                // Equal counts are taken to mean no change. This holds because Union can only add
                // entries and Except can only remove them.
                if (expectedAttendees.Count == existingAttendees.Count)
                {
                    return Result.Ok(existingAttendees);
                }

                // The update object carries only participants, so the SDK call changes nothing
                // else on the meeting.
                var updateMeeting = new OnlineMeeting
                {
                    Participants = new MeetingParticipants
                    {
                        Attendees = expectedAttendees
                    }
                };
                var updateRequest = graphClient.Users[settings.TechnicalUserId()].OnlineMeetings[existingMeeting.Id]
                    .Request();
                var graphUpdateResult = await updateRequest.UpdateAsync(updateMeeting);
                // The SDK's returned attendees are used only for the warning below. The result of
                // this method comes from the PATCH response.
                var graphExpectedAttendees = graphUpdateResult.Participants.Attendees.ToList();

                if (graphExpectedAttendees.Count != expectedAttendees.Count)
                {
                    Log.Warn(
                        $"Update call for attendees was successful, but updated meeting ${existingMeeting.JoinWebUrl} has ${graphExpectedAttendees.Count} attendees when ${expectedAttendees.Count} were expected.");
                }

                // Make rest request to API as the graph SDK does not serialize attendee list and roles on update.
                var updateResult = await UpdateMeetingAttendees(graphClient, updateRequest.RequestUrl, updateMeeting.Participants.Attendees);
                // The returned list reflects what Graph reports after the PATCH, which may differ
                // in size from the expected list. That difference is only logged.
                if (updateResult.Count() != expectedAttendees.Count)
                {
                    Log.Warn(
                        $"Update call for attendees was successful, but updated meeting ${existingMeeting.JoinWebUrl} has ${updateResult.Count} attendees when ${expectedAttendees.Count} were expected.");
                }

                return Result.Ok(updateResult);
            }
            catch (Exception e)
            {
                Log.Error("Failed to change meeting participants", e);
                throw;
            }
            
        }

        /// <summary>
        /// Rebuilds the attendees as the custom JSON shapes and serializes them with
        /// System.Text.Json. The body, which holds only participants, is sent as a PATCH to the
        /// given meeting URL. On a success status the response is parsed into an OnlineMeeting and
        /// its attendees are returned. Any other status logs the response body and throws.
        /// </summary>
        private static async Task<List<MeetingParticipantInfo>> UpdateMeetingAttendees(GraphServiceClient appClient,
            string requestUrl,
            IEnumerable<MeetingParticipantInfo> attendees)
        {
            // Attendee info is not updated correctly in the graph SDK (participant role and object data), so handcrafting the API update instead.
            var participants = new MeetingParticipantsJson();
            foreach (var participant in attendees)
            {
                participants.Attendees.Add(new MeetingParticipantJson(participant));
            }

            var objectToSerialize = new OnlineMeetingJson() { Participants = participants };
            var httpContent = JsonSerializer.Serialize(objectToSerialize);
            // The request is built outside the SDK request pipeline. It is disposed once the
            // response has been read.
            using (var newRequest = new HttpRequestMessage(new HttpMethod("PATCH"), requestUrl))
            {
                newRequest.Content = new StringContent(httpContent, Encoding.UTF8, "application/json");
                // A hand-built request carries no credentials, so the client's authentication
                // provider must add them before sending.
                await appClient.AuthenticationProvider.AuthenticateRequestAsync(newRequest);
                var patchresult = await appClient.HttpProvider.SendAsync(newRequest);
                var payload = await patchresult.Content.ReadAsStringAsync();
                if (patchresult.IsSuccessStatusCode)
                {
                    var jsonPayload = JsonSerializer.Deserialize<Microsoft.Graph.OnlineMeeting>(payload);
                    return jsonPayload.Participants.Attendees.ToList();
                }
                else
                {
                    Log.Error(
                        $"Failed to update meeting attendees, status code: {patchresult.StatusCode}. Response: \r\n{payload}");
                    throw new Exception($"Failed to update meeting attendees, status code: {patchresult.StatusCode}");
                }
            }
        }

        /// <summary>
        /// Returns false when the lookup fails, which covers zero or several matches and Graph
        /// errors, since the lookup turns these into a Fail. A failing delete call still throws.
        /// </summary>
        public static async Task<bool> DeleteOnlineMeeting(MSTeamsSettings settings, string joinWebUrl)
        {
            if (string.IsNullOrEmpty(joinWebUrl))
            {
                throw new ArgumentException($"'{nameof(joinWebUrl)}' cannot be null or empty.", nameof(joinWebUrl));
            }

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException("Graph has not been initialized for app-only auth");
            }

            var resultMeeting = await GetMeetingForJoinWebUrl(settings, joinWebUrl);
            if (!resultMeeting.Success)
            {
                return false;
            }

            await graphClient.Users[settings.TechnicalUserId()].OnlineMeetings[resultMeeting.Value.Id].Request()
                .DeleteAsync();
            return true;
        }

        /// <summary>
        /// Blocking wrapper for synchronous callers. Task.Run moves the async work to the thread
        /// pool, so blocking on Result does not wait on the caller's synchronization context.
        /// Exceptions arrive wrapped in an AggregateException.
        /// </summary>
        public static Result<OnlineMeeting> GetMeetingForJoinWebUrlSync(MSTeamsSettings settings, string joinWebUrl)
        {
            return Task.Run(async () => await GetMeetingForJoinWebUrl(settings, joinWebUrl)).Result;
        }

        /// <summary>
        /// The argument and client checks sit outside the try, so they fault the returned task.
        /// Lookup errors, and a match count other than 1, are logged and returned as a Fail with a
        /// null message.
        /// </summary>
        private static async Task<Result<OnlineMeeting>> GetMeetingForJoinWebUrl(MSTeamsSettings settings,
            string joinWebUrl)
        {
            if (string.IsNullOrEmpty(joinWebUrl))
            {
                throw new ArgumentException($"'{nameof(joinWebUrl)}' cannot be null or empty.", nameof(joinWebUrl));
            }

            var graphClient = GetAppClient(settings);
            if (graphClient == null)
            {
                throw new NullReferenceException("Graph has not been initialized for app-only auth");
            }

            try
            {
                // Single quotes are doubled for the OData string literal. For example, a'b becomes
                // 'a''b' inside the filter. The Prefer header asks Graph to include enum members
                // it would otherwise leave out of responses.
                var meetings = await graphClient.Users[settings.TechnicalUserId()].OnlineMeetings.Request(new HeaderOption[]{ OnlineMeetingManager.HeaderIncludeUnknownEnumMembers})
                    .Filter($"JoinWebURL eq '{joinWebUrl.Replace("'", "''")}'").GetAsync();
                // Count is taken from the returned page. Zero matches and duplicate matches both
                // end up as a Fail.
                if (meetings.Count != 1)
                {
                    throw new Exception(
                        $"Found {meetings.Count} meetings and expected exactly 1 when searching with JoinWebURL '{joinWebUrl}'");
                }

                return Result.Ok(meetings.CurrentPage[0]);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to find online meeting for joinWebURL '{joinWebUrl}'", e);
                return Result.Fail<OnlineMeeting>(null);
            }
        }
        
        /// <summary>
        /// Convert a training event model to a graph object so update and create can be synchronized.
        /// </summary>
        /// <param name="trainingEvent">Input training event model.</param>
        /// <param name="defaults">Default settings to configure meeting with.</param>
        /// <param name="includeAttendees">Whether attendees and trainers are added to the meeting.</param>
        /// <returns></returns>
        public static OnlineMeeting CreateMeetingFromTrainingEvent(TrainingEventModel trainingEvent,
            MsTeamsOnlineMeetingDefaultSettings defaults, bool includeAttendees = true)
        {
            // StartDate and EndDate must have values, or Value throws. Marking them Local makes
            // DateTimeOffset use the server's offset. For example, 09:00 on a UTC+1 server becomes
            // 09:00+01:00, that is 08:00 UTC.
            var meeting = new OnlineMeeting()
            {
                Subject = trainingEvent.Title,
                // https://learn.microsoft.com/en-us/dotnet/api/microsoft.graph.onlinemeeting.startdatetime?view=graph-dotnet-5.0#remarks
                // MS Teams engine auto-converts to UTC
                StartDateTime = new(DateTime.SpecifyKind(trainingEvent.StartDate.Value, DateTimeKind.Local)),
                EndDateTime = new(DateTime.SpecifyKind(trainingEvent.EndDate.Value, DateTimeKind.Local)),
            };

            // With includeAttendees false, Participants stays null, and SetMeetingDefaults then
            // allows only the organizer to present.
            if (includeAttendees)
            {
                // Without an event Id there is nothing to query, so the list starts empty and only
                // trainers are added.
                if (trainingEvent.Id.HasValue)
                {
                    meeting.Participants = new MeetingParticipants()
                    {
                        Attendees = GetAttendees((Guid)trainingEvent.Id)
                    };
                }
                else
                {
                    meeting.Participants = new MeetingParticipants()
                    {
                        Attendees = new List<MeetingParticipantInfo>()
                    };
                }
                var trainerProposals = OnlineMeetingAttendee.ConvertTrainersToParticipants(trainingEvent.Trainers).Values;
                // Presenters from the database list are dropped and the trainers are added as
                // presenters. An attendee that the comparer matches to a trainer keeps its
                // database entry, because Union keeps the first occurrence. The result stays a
                // deferred query and is re-evaluated on each enumeration.
                meeting.Participants.Attendees = meeting.Participants.Attendees
                    .Where(a => a.Role != OnlineMeetingRole.Presenter)
                    .Union(trainerProposals, OnlineMeetingComparer.ParticipantUpnAzureIdComparer);
            }
            // Applied last, because the allowed-presenters choice depends on the final attendee
            // roles.
            SetMeetingDefaults(meeting, defaults);
            return meeting;
        }

        /// <summary>
        /// Builds a fresh meeting with only the start, end, subject and attendees of the source. If
        /// the source has no Participants, Attendees is null.
        /// </summary>
        private static OnlineMeeting CreateMeetingSafeForUpdate(OnlineMeeting meetingToCopy,
            MsTeamsOnlineMeetingDefaultSettings defaults)
        {
            var result = new OnlineMeeting()
            {
                StartDateTime = meetingToCopy.StartDateTime,
                EndDateTime = meetingToCopy.EndDateTime,
                Subject = meetingToCopy.Subject,
            };
            result.Participants = new MeetingParticipants()
            {
                Attendees = meetingToCopy.Participants?.Attendees
            };
            SetMeetingDefaults(result, defaults);
            return result;
        }

        /// <summary>
        /// AllowedPresenters is Organizer when there are no attendees or none has the Presenter
        /// role. Otherwise it is RoleIsPresenter. Example: two attendees, one of them a presenter,
        /// gives RoleIsPresenter. Every other policy value is copied from the defaults on each
        /// call, which overwrites any earlier values.
        /// </summary>
        private static void SetMeetingDefaults(OnlineMeeting meeting, MsTeamsOnlineMeetingDefaultSettings defaults)
        {
            meeting.AllowedPresenters = meeting?.Participants?.Attendees == null || !meeting.Participants.Attendees.Any(a => a.Role == OnlineMeetingRole.Presenter)
                ? OnlineMeetingPresenters.Organizer
                : OnlineMeetingPresenters.RoleIsPresenter;
            meeting.AllowAttendeeToEnableCamera = defaults.AllowAttendeeToEnableCamera();
            meeting.AllowAttendeeToEnableMic = defaults.AllowAttendeeToEnableMic();
            meeting.AllowMeetingChat = defaults.AllowMeetingChat();
            meeting.AllowTeamworkReactions = defaults.AllowTeamworkReactions();
            meeting.IsEntryExitAnnounced = defaults.IsEntryExitAnnounced();
            meeting.LobbyBypassSettings = new LobbyBypassSettings()
            {
                Scope = defaults.LobbyBypassScope()
                // All other settings are ignored with the scope setting
            };
            meeting.RecordAutomatically = defaults.RecordAutomatically();
        }

        /// <summary>
        /// Fetch a list of user trainings and assign them attendee status.
        /// </summary>
        /// <param name="trainingId"></param>
        /// <returns></returns>
        public static List<MeetingParticipantInfo> GetAttendees(Guid trainingId)
        {
            // The using block disposes the connection after the rows have been mapped and
            // materialized.
            using (IDbConnection cnn = Database.CreateConnection())
            {
                cnn.Open();
                // The first half returns booked or invited users with IsTrainer 0, excluding
                // hybrid on-site participation. The second half returns the event's trainers with
                // IsTrainer 1, whose UPN falls back to the trainer email when there is no contact
                // email. SQL UNION removes only identical rows, so a user who is both booked and a
                // trainer appears twice. The left joins can give a null UPN or Azure id, and
                // several external-reference rows for one user give several rows.
                var query = @"
SELECT
    u.intUserCn AS VeldabexId,
	uc.email AS UserPrincipalName,
	er.azureAD_id AS AzureAdId,
	CAST(0 AS BIT) AS IsTrainer
FROM
    v_Users u
    JOIN tblUserTrainingStatus uts
        ON  uts.user_id = u.intUserCn
    LEFT JOIN tblUsersContacts uc
        ON  uc.user_id = u.intUserCn
        AND uc.contactType_id = 1
    LEFT JOIN tblUserExternalReferences er
        ON  er.user_id = u.intUserCn
WHERE
    uts.training_id = @trainingId
    -- Booked, Invited, Invite Acknowledged
    AND uts.actionclass_id IN (20, 30, 60)
    -- only consider online participation for hybrid events
    AND (uts.hybridParticipation IS NULL OR uts.hybridParticipation = 2)

UNION

SELECT
    u.intUserCn AS VeldabexId,
	ISNULL(uc.email, t.email) AS UserPrincipalName,
	er.azureAD_id AS AzureAdId,
	CAST(1 AS bit) AS IsTrainer
FROM
    v_Users u
    JOIN tblTrainers t
        ON  t.user_id = u.intUserCn
    JOIN tblTrainingsTrainers tt
        ON  tt.trainer_id = t.id
    LEFT JOIN tblUsersContacts uc
        ON  uc.user_id = u.intUserCn
        AND uc.contactType_id = 1
    LEFT JOIN tblUserExternalReferences er
        ON  er.user_id = u.intUserCn
WHERE
    tt.training_id = @trainingId";

                // We need more information beyond what is defined in the base class MeetingParticipantInfo, so convert to our own class which allows us to track the Veldabex User ID.
                var fetchData = cnn.Query<OnlineMeetingAttendee>(query, new { @trainingId = trainingId }, commandTimeout: Database.CommandTimeout);
                // Each row becomes a MeetingParticipantInfo through GetMeetingParticipantInfo. The
                // list is built before the connection is disposed.
                return (from x in fetchData let x2 = x.GetMeetingParticipantInfo() select x2).ToList();
            }
        }

        /// <summary>
        /// Picks the attendance report with the highest TotalParticipantCount; on a tie, the first
        /// one listed wins. It then loads that report's records. Only the first page of reports and
        /// of records is read. When there are no reports, the result is an Ok holding an empty
        /// report object. A failed lookup or a Graph error gives a Fail with a null message.
        /// </summary>
        public static async Task<Result<VeldabexAttendanceReport>> GetVeldabexAttendanceReport(MSTeamsSettings settings, string joinWebUrl)
        {
            var resultMeeting = await GetMeetingForJoinWebUrl(settings, joinWebUrl);
            var graphClient = GetAppClient(settings);
            if (!resultMeeting.Success) { return Result.Fail<VeldabexAttendanceReport>( null); }
            var veldabexAttendanceReports = new VeldabexAttendanceReport();
            var existingMeeting = resultMeeting.Value;
            try 
            {
                var reportList = (await graphClient.Users[settings.TechnicalUserId()].OnlineMeetings[existingMeeting.Id].AttendanceReports.Request().GetAsync()).CurrentPage.ToList();
                if (reportList.Count != 0)
                {
                    var attendanceReport = reportList.OrderByDescending(ar => ar.TotalParticipantCount).FirstOrDefault();
                    var attendanceRecords = (await graphClient.Users[settings.TechnicalUserId()].OnlineMeetings[existingMeeting.Id].AttendanceReports[attendanceReport.Id].AttendanceRecords.Request().GetAsync()).CurrentPage.ToList();

                    veldabexAttendanceReports.meetingAttendanceReport = attendanceReport;
                    veldabexAttendanceReports.attendanceRecords = attendanceRecords;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to find attendanceRecord for joinWebURL '{joinWebUrl}'", e);
                return Result.Fail<VeldabexAttendanceReport>(null);
            }

            return Result.Ok(veldabexAttendanceReports);
        }

        /// <summary>
        /// High level method to convert from the settings to the cached graph client system.
        /// </summary>
        /// <param name="settings">Microsoft-provided settings object.</param>
        /// <returns></returns>
        private static GraphServiceClient GetAppClient(MSTeamsSettings settings)
        {
            // A new factory pair is built on every call. Any reuse of clients is decided inside
            // CachedGraphServiceClientFactory.
            var Factory =
                new CachedGraphServiceClientFactory(new GraphServiceClientFactory(settings));
            var graphClient = Factory.GetGraphServiceClient();

            return graphClient;
        }
    }
}
