/*
 * Publishes or withdraws a Teams online meeting for a training event and adds or removes meeting
 * participants, blocking on OnlineMeetingManager's async calls. Publishing creates the meeting
 * from the event, stores the returned link in ExternalLink and saves the event through
 * TrainingEventModel.SaveProcess. Unpublishing deletes the meeting that ExternalLink names. The
 * four public participant methods pass an add/remove flag to one of two private workers: one takes
 * int user ids, the other Guid trainer ids. Each worker converts ids to MeetingParticipantInfo and
 * keeps those with a UPN or an identity user id. It sends them to ChangeMeetingParticipants and
 * reports through Result.
 */
using log4net;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Configuration;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.MsTeams
{
    [ComVisible(true)]
    public class MsTeamsTrainingValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MsTeamsTrainingValidator));

        /// <summary>
        /// doPublish chooses between creating and deleting. Null arguments throw. Other failures
        /// come back as a localized resource string in error.
        /// </summary>
        public bool TryPublishingMsTeamsEvent(AppUser publishingUser, bool doPublish, TrainingEventModel trainingEvent, out string error)
        {
            error = null;
            // Compared directly with StartDate, so StartDate is taken to be in the server's local
            // time.
            DateTime now = DateTime.Now; //server side time
            if (publishingUser == null)
            {
                throw new ArgumentNullException(nameof(publishingUser));
            }
            if (trainingEvent == null)
            {
                throw new ArgumentNullException(nameof(trainingEvent));
            }

            if (doPublish)
            {
                //TRAIN EVENT IS CLOSED (TERMINATED) SO WE HAVE NOTHING TO DO
                if (trainingEvent.IsClosed)
                {
                    // A closed event counts as success without any Teams call, and ExternalLink is
                    // left untouched.
                    return true;
                }

                //TRAIN EVENT IS NOT OPEN YET
                string onlineMeeting = null;
                // A start equal to now passes, and any earlier start fails before Graph is called.
                // Example: StartDate 09:00 with now 09:05 returns false with the CreateFailed
                // text.
                if (trainingEvent.StartDate < now)
                {
                    Log.ErrorFormat("The given StartDate {0} is not in the future as expected {1}", trainingEvent.StartDate, now);
                    error = publishingUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.CreateFailed");
                    return false;
                }

                try
                {
                    onlineMeeting = Task.Run(async () => await OnlineMeetingManager.CreateOnlineMeeting(publishingUser.VeldabexSettings.Features.MSTeams, trainingEvent)).Result;
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to create onlineMeeting", e);
                    // Because Result wraps errors in an AggregateException, the Graph
                    // ServiceException is looked for in InnerException. Only the message about
                    // presenter or coorganizer roles for non-AAD attendees maps to TrainerNotAAD;
                    // every other error maps to CreateFailed.
                    var se = e.InnerException as Microsoft.Graph.ServiceException;
                    if (se != null && se.Message.Contains("Assigning 'presenter' or 'coorganizer' role to non AAD attendees is not allowed"))
                    {
                        error = publishingUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.TrainerNotAAD");
                    }
                    else
                    {
                        error = publishingUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.CreateFailed");
                    }
                    return false;
                }

                // A null or empty link is a failure even when no exception was thrown.
                if (!string.IsNullOrEmpty(onlineMeeting))
                {
                    // Set on the model before the save below, so the save includes the new link.
                    trainingEvent.ExternalLink = onlineMeeting;

                    // possibly, we need to save the link that belongs to the new eventOnlineMeeting
                    TrainingEventModel.SaveProcess.Start(trainingEvent, publishingUser, true,
                        new List<Guid>(), //because we don't changed the courses
                        new List<Guid>(), //because we don't changed the attenders
                        trainingEvent.Trainers, null, false, false);
                    return true;
                }
                else
                {
                    error = publishingUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.CreateFailed");
                    return false;
                }
            }
            else
            {
                bool ret = true;
                try
                {
                    // The meeting to delete is found by the stored ExternalLink. A false return
                    // and an exception are handled alike.
                    ret = Task.Run(async () => await OnlineMeetingManager.DeleteOnlineMeeting(publishingUser.VeldabexSettings.Features.MSTeams, trainingEvent.ExternalLink)).Result;
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to delete onlineMeeting", e);
                    ret = false;
                }

                if (!ret)
                {
                    error = publishingUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.DeleteFailed");
                }
                // The unpublish path always returns true, so a failed delete shows only as the
                // DeleteFailed text in error.
                return true;
            }
        }

        /// <summary>
        /// The four public methods differ only in the worker they call and the flag they pass. The
        /// parameter named userIdsToAdd is also the set of ids to remove.
        /// </summary>
        public Result<Dictionary<int, MeetingParticipantInfo>> TryAddingAttendees(MSTeamsSettings mSTeamsSettings, string joinWebUrl, IEnumerable<int> userIdsToAdd, out List<MeetingParticipantInfo> updatedAttendees)
        {
            return TryChangingAttendees(mSTeamsSettings, joinWebUrl, userIdsToAdd, out updatedAttendees, true);
        }

        public Result<Dictionary<Guid, MeetingParticipantInfo>> TryAddingTrainers(MSTeamsSettings mSTeamsSettings, string joinWebUrl, IEnumerable<Guid> trainerIdsToAdd, out List<MeetingParticipantInfo> updatedAttendees)
        {
            return TryChangingTrainers(mSTeamsSettings, joinWebUrl, trainerIdsToAdd, out updatedAttendees, true);
        }

        public Result<Dictionary<int, MeetingParticipantInfo>> TryRemovingAttendees(MSTeamsSettings mSTeamsSettings, string joinWebUrl, IEnumerable<int> userIdsToAdd, out List<MeetingParticipantInfo> updatedAttendees)
        {
            return TryChangingAttendees(mSTeamsSettings, joinWebUrl, userIdsToAdd, out updatedAttendees, false);
        }

        public Result<Dictionary<Guid, MeetingParticipantInfo>> TryRemovingTrainers(MSTeamsSettings mSTeamsSettings, string joinWebUrl, IEnumerable<Guid> trainerIdsToAdd, out List<MeetingParticipantInfo> updatedAttendees)
        {
            return TryChangingTrainers(mSTeamsSettings, joinWebUrl, trainerIdsToAdd, out updatedAttendees, false);
        }

        /// <summary>
        /// Returns Ok with the eligible participants keyed by user id, even when none qualified and
        /// no Teams call was made. updatedAttendees holds whatever the service returned, or an
        /// empty list.
        /// </summary>
        private Result<Dictionary<int, MeetingParticipantInfo>> TryChangingAttendees(MSTeamsSettings mSTeamsSettings, string joinWebUrl, IEnumerable<int> userIdsToAdd, out List<MeetingParticipantInfo> updatedAttendees, bool doAddAttendees)
        {
            updatedAttendees = new List<MeetingParticipantInfo>();

            // Used only in log and failure messages.
            var operationText = doAddAttendees ? "book" : "cancel";

            if (string.IsNullOrEmpty(joinWebUrl))
            {
                return Result.Fail<Dictionary<int, MeetingParticipantInfo>>($"Attempted to {operationText} users for an MS Teams meeting but no joinWebUrl was provided.");
            }

            try
            {
                // Convert our users to be added in participants for our Teams meeting
                Dictionary<int, MeetingParticipantInfo> allParticipants = OnlineMeetingAttendee.ConvertUsersToParticipants(userIdsToAdd);
                // The null-conditional chain handles a missing Identity or User. For example, an
                // entry with an empty Upn and Identity null is dropped.
                Dictionary<int, MeetingParticipantInfo> eligibleAttendees = allParticipants.Where(pair => pair.Value != null && (!string.IsNullOrEmpty(pair.Value.Upn) || !string.IsNullOrEmpty(pair.Value?.Identity?.User?.Id)))
                                                                                           .ToDictionary(pair => pair.Key, pair => pair.Value);

                // With no eligible participants, the Teams call is skipped and an empty dictionary
                // is returned as success.
                if (eligibleAttendees.Any())
                {
                    // Update the attendee list on the Teams meeting
                    Result<List<MeetingParticipantInfo>> result = null;
                    try
                    {
                        result = Task.Run(async () => await OnlineMeetingManager.ChangeMeetingParticipants(mSTeamsSettings, joinWebUrl, eligibleAttendees.Values, doAddAttendees)).Result;
                    }
                    catch (Exception e)
                    {
                        // The exception is only logged here. result stays null, so the check below
                        // reports the failure.
                        Log.Error($"MS Teams meeting update failed while trying to {operationText} user(s)", e);
                    }

                    if (result == null || !result.Success)
                    {
                        return Result.Fail<Dictionary<int, MeetingParticipantInfo>>($"Meeting participant update failed, if an exception occurred it will have been logged.");
                    }

                    // Taken from the service response rather than from eligibleAttendees.
                    updatedAttendees = result.Value;
                }

                // The dictionary holds what was submitted, not what the service confirmed.
                return Result.Ok(eligibleAttendees);
            }
            catch (Exception ex)
            {
                Log.Error($"Unhandled exception occurred when trying to change attendees:", ex);
                return Result.Fail<Dictionary<int, MeetingParticipantInfo>>("Unhandled exception");
            }
        }

        private Result<Dictionary<Guid, MeetingParticipantInfo>> TryChangingTrainers(MSTeamsSettings mSTeamsSettings, string joinWebUrl, IEnumerable<Guid> trainerIdsToAdd, out List<MeetingParticipantInfo> updatedAttendees, bool doAddAttendees)
        {
            updatedAttendees = new List<MeetingParticipantInfo>();

            var operationText = doAddAttendees ? "book" : "cancel";

            if (string.IsNullOrEmpty(joinWebUrl))
            {
                return Result.Fail<Dictionary<Guid, MeetingParticipantInfo>>($"Attempted to {operationText} users for an MS Teams meeting but no joinWebUrl was provided.");
            }

            try
            {
                // Convert our users to be added in participants for our Teams meeting
                Dictionary<Guid, MeetingParticipantInfo> allParticipants = (trainerIdsToAdd != null && trainerIdsToAdd.Count() > 0) ? OnlineMeetingAttendee.ConvertTrainersToParticipants(trainerIdsToAdd) : new Dictionary<Guid, MeetingParticipantInfo>();
                Dictionary<Guid, MeetingParticipantInfo> eligibleTrainers = allParticipants.Where(pair => pair.Value != null && (!string.IsNullOrEmpty(pair.Value.Upn) || !string.IsNullOrEmpty(pair.Value?.Identity?.User?.Id)))
                                                                                           .ToDictionary(pair => pair.Key, pair => pair.Value);

                if (eligibleTrainers.Any())
                {
                    // Update the attendee list on the Teams meeting
                    Result<List<MeetingParticipantInfo>> result = null;
                    try
                    {
                        result = Task.Run(async () => await OnlineMeetingManager.ChangeMeetingParticipants(mSTeamsSettings, joinWebUrl, eligibleTrainers.Values, doAddAttendees)).Result;
                    }
                    catch (Exception e)
                    {
                        Log.Error($"MS Teams meeting update failed while trying to {operationText} user(s)", e);
                    }

                    // A null result means the call above threw and was logged.
                    if (result == null || !result.Success)
                    {
                        return Result.Fail<Dictionary<Guid, MeetingParticipantInfo>>($"Meeting participant update failed, if an exception occurred it will have been logged.");
                    }

                    updatedAttendees = result.Value;
                }

                // An empty dictionary here means no trainer was eligible and Teams was not
                // contacted.
                return Result.Ok(eligibleTrainers);
            }
            catch (Exception ex)
            {
                Log.Error($"Unhandled exception occurred when trying to change attendees:", ex);
                return Result.Fail<Dictionary<Guid, MeetingParticipantInfo>>("Unhandled exception");
            }
        }
    }
}
