/*
 * Checks and maintains a training event's seat allocation, media booking and day agenda, and takes
 * defaults, authorization and online-meeting updates from its training title. ValidateSeatCounts
 * copies Seats, keyed by mandator, organisation unit or Guid.Empty for unrestricted seats. It then
 * subtracts each booking-statistics row from the unit's own entry, the unrestricted entry, an
 * ancestor unit and finally the released waiting-list seats. UpdateSeats reloads Seats from the
 * database and snapshots them in _originalSeats. TrainingEventAgendas builds one agenda day per
 * calendar day on demand and merges stored days once per instance after the event has an Id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using log4net;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Authorization;
using static Veldabex.BizObjects.BOTrainingAgenda;
using Veldabex.BizObjects.Configuration;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.MsTeams;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Microsoft.Graph;
using Right = Veldabex.Core.Enums.Right;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    public partial class TrainingEventModel : ItemModel, ICloneable, IRelatedAuthorization
    {
        [NotViewEquatable]
        public ItemType RelatedItemType => ItemType.TrainingTitle;

        public Dictionary<int, TrainingEventAgendaDay> TrainingEventAgendas
        {
            get 
            {
                // && binds tighter than ||, so this reloads when the agenda is empty, or when both
                // dates are set and the entry count differs from the day span. Keys are zero-based
                // day indexes.
                if (_agenda.Count == 0 || this.EndDate.HasValue && this.StartDate.HasValue &&
                    _agenda.Count != DayCountFromStartEndDate)
                {
                    LoadTrainingEventAgenda();
                }
                return _agenda;
            }
        }

        private int DayCountFromStartEndDate
        {
            get
            {
                // Only calendar dates count, not times: a start on the 3rd at 16:00 and an end on
                // the 5th at 09:00 give 5 - 3 + 1 = 3 days. Gives 0 when either date is missing.
                return this.EndDate.HasValue && this.StartDate.HasValue ? this.EndDate.Value.Date.Subtract(this.StartDate.Value.Date).Days + 1 : 0;
            }
        }

        /// <summary>
        /// Returns the base validation results (when validateBase is set) plus seat and
        /// waiting-list errors. Booked users are matched against the configured seats using the
        /// per-org-unit booking statistics.
        /// </summary>
        public IEnumerable<ValidationResult> ValidateSeatCounts(ValidationContext validationContext, AppUser currentUser, bool validateBase = true)
        {

            List<ValidationResult> results = new List<ValidationResult>();

            if (validateBase)
            {
                results = new List<ValidationResult>(base.Validate(validationContext, currentUser));
            }

            // Without an Id there are no booking statistics to load, so only the base results are
            // returned.
            if (!this.Id.HasValue)
            {
                return results;
            }

            if (!IsMicroTraining)
            {
                // The sum includes every key, the unrestricted Guid.Empty entry too, so a single
                // positive entry anywhere satisfies this rule.
                if (Seats.Select(seat => seat.Value).Sum() == 0)
                {
                    results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.MaxParticipantsMandatory"),
                        new string[] {currentUser.ResourceString("AdminTool.Inhalt.Trainings.Edit.Label.MaxParticipants")}));
                }
            }

            // Capacity is consumed from a copy so that the model's Seats keep the values the user
            // entered.
            var tempSeats = new Dictionary<Guid, int>(Seats);

            var trainingStatistics = BOTraining.GetTrainingRegisteredSeatsPerOrgUnits(this.Id.Value, currentUser.Mandator.TrainingsMultiMandator);

            var ous = BOOrganisationUnits.GetOrganisationUnitsTreeForTraining(currentUser.Mandator.Id, TrainingTitleID);

            // When unrestricted seats are offered, each mandator that appears in the statistics
            // must also have its own key in Seats.
            if (tempSeats.Keys.Contains(Guid.Empty) && tempSeats[Guid.Empty] > 0)
            {
                var distinctMandatorIds = trainingStatistics.AsEnumerable().Select(row => WELRODOR.Utils.CommonHelper.GetGuid(row["mandator_id"])).Distinct();
                var allMandatorIdsHaveSeatCount = distinctMandatorIds.All(mandator_id => tempSeats.Keys.Contains(mandator_id));

                if (!allMandatorIdsHaveSeatCount)
                {
                    results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.NotAllMandatorsSelected"),
                        new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.Edit.Label.MaxParticipants") }));
                }
            }

            // Total released seats across all rows, with nulls counted as 0. Rows that still lack
            // seats draw from this one shared budget.
            var releasedSeats = trainingStatistics.AsEnumerable().Select(row => row.Field<int?>("releasedSeatCount").HasValue ? row.Field<int?>("releasedSeatCount").Value : 0).Sum();

            // Read from the first statistics row only; 0 when there are no rows.
            var waitingListCount = trainingStatistics.Rows.Count > 0 ? (int)trainingStatistics.Rows[0]["waitingListCount"] : 0;

            // True in multi-mandator mode when Seats has no entry for any unit whose id equals its
            // mandator_id. In that case a booking unit without its own seat entry fails at once.
            var maxSeatsDisteredPerOrgUnit = currentUser.Mandator.TrainingsMultiMandator && !ous.AsEnumerable().Any(row => WELRODOR.Utils.CommonHelper.GetGuid(row["id"]) == WELRODOR.Utils.CommonHelper.GetGuid(row["mandator_id"]) && tempSeats.ContainsKey(WELRODOR.Utils.CommonHelper.GetGuid(row["mandator_id"])));

            // Rows are handled in the order returned and each row lowers the remaining capacity.
            // An early row can therefore use up a pool a later row needs. The loop stops at the
            // first failure, so it adds at most one MaxParticipantsValue error.
            foreach (DataRow statisticsRow in trainingStatistics.Rows)
            {
                // Check validity Count seats
                Guid bookingOrganisationUnit_id = WELRODOR.Utils.CommonHelper.GetGuid(statisticsRow["bookingOrganisationUnit_id"]);
                // A missing count is read as 0, and such rows are skipped.
                int bookedUserCount = WELRODOR.Utils.CommonHelper.GetInt(statisticsRow["bookedUserCount"], 0);
                Guid mandator_id = WELRODOR.Utils.CommonHelper.GetGuid(statisticsRow["mandator_id"]);


                // Enough free seats
                if (bookedUserCount != 0)
                {
                    // Seats per mandators
                    if (!currentUser.Mandator.TrainingsMultiMandator && tempSeats.ContainsKey(mandator_id) && tempSeats[mandator_id] >= bookedUserCount)
                    {
                        // In single-mandator mode a mandator entry that covers the whole row
                        // absorbs it. Otherwise the row falls through to the org-unit checks.
                        tempSeats[mandator_id] -= bookedUserCount;
                    }
                    else
                    {
                        // Max participants for mandator
                        if (maxSeatsDisteredPerOrgUnit && !tempSeats.ContainsKey(bookingOrganisationUnit_id))
                        {
                            results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.MaxParticipantsValue"),
                                new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.Edit.Label.MaxParticipants") }));
                            // Stops at this error, so no later rows are checked.
                            break;
                        }
                        // The booking unit's own seat entry is tried first.
                        if (tempSeats.ContainsKey(bookingOrganisationUnit_id) && tempSeats[bookingOrganisationUnit_id] > 0)
                        {
                            if (tempSeats[bookingOrganisationUnit_id] >= bookedUserCount)
                            {
                                tempSeats[bookingOrganisationUnit_id] -= bookedUserCount;
                                // The row is fully covered, so the unrestricted, parent and
                                // released-seat checks are skipped.
                                continue;
                            }
                            else
                            {
                                // Partial use happens only when released seats exist. Example: the
                                // unit has 3 seats left and the row books 5, so the unit drops to
                                // 0 and the other 2 must come from the later pools. With no
                                // released seats the count stays at 5 and the unit's 3 seats are
                                // not touched.
                                if (releasedSeats > 0)
                                {
                                    // Temporary reduce bookedUserCount to available seats in this org unit
                                    // to determine if waiting list budget may finally fix the issue
                                    bookedUserCount -= tempSeats[bookingOrganisationUnit_id];
                                    tempSeats[bookingOrganisationUnit_id] = 0;
                                }
                            }
                        }

                        // Unrestricted seats
                        if (tempSeats.ContainsKey(Guid.Empty) && tempSeats[Guid.Empty] >= bookedUserCount)
                        {
                            // Unrestricted seats cover the whole remaining count or none of it.
                            tempSeats[Guid.Empty] -= bookedUserCount;
                        }
                        else
                        {
                            // Check parental ou
                            bool parentOuHadEnoughFreeSeats = false;
                            // Finds the booking unit's parent in the org-unit tree.
                            // SingleOrDefault returns null when there is no row and throws when
                            // more than one row has this id.
                            var parent_id = ous.AsEnumerable().Where(row => WELRODOR.Utils.CommonHelper.GetGuid(row["id"]) == bookingOrganisationUnit_id).Select(row => WELRODOR.Utils.CommonHelper.GetGuidNullable(row["parent_id"])).SingleOrDefault();
                            if (parent_id.HasValue)
                            {
                                var parent = ous.AsEnumerable().SingleOrDefault(row => WELRODOR.Utils.CommonHelper.GetGuid(row["id"]) == parent_id.Value);
                                // Walks up the ancestors until one has enough remaining seats for
                                // the whole count or no matching parent row is found. Seats are
                                // never split across several ancestors.
                                while (parent!=null)
                                {
                                    Guid parentOU_id = WELRODOR.Utils.CommonHelper.GetGuid(parent["id"]);
                                    if (tempSeats.ContainsKey(parentOU_id) && tempSeats[parentOU_id] >= bookedUserCount)
                                    {
                                        tempSeats[parentOU_id] -= bookedUserCount;
                                        // Sets the booking unit's entry to 0, adding the key if it
                                        // was absent, once its users are charged to the ancestor.
                                        tempSeats[bookingOrganisationUnit_id] = 0;
                                        parentOuHadEnoughFreeSeats = true;
                                        break;
                                    }
                                    // Moves to the next ancestor by matching the current row's
                                    // parent_id against the ids in the tree.
                                    parent = ous.AsEnumerable().SingleOrDefault(row => WELRODOR.Utils.CommonHelper.GetGuid(parent["parent_id"]) == WELRODOR.Utils.CommonHelper.GetGuid(row["id"]));
                                }
                            }
                            // Consider waiting list budget
                            if (!parentOuHadEnoughFreeSeats)
                            {
                                // Released seats are the last pool. Example: 4 released and 2
                                // still needed leaves 2 for later rows.
                                if (releasedSeats >= bookedUserCount)
                                {
                                    releasedSeats -= bookedUserCount;
                                }
                                else
                                {
                                    //No free seats available, validation has failed
                                    results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.MaxParticipantsValue"),
                                    new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.Edit.Label.MaxParticipants") }));
                                    // No pool could cover the row, so the check ends with one
                                    // error.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Check validity max. waiting list
            if (waitingListCount > 0)
            {
                // When anyone is waiting, MaxWaitList must be set and not below the current count.
                // Example: 5 waiting with a maximum of 3 fails.
                if (!MaxWaitList.HasValue || MaxWaitList.Value < waitingListCount)
                {
                    results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.MaxWaitingListValue"),
                        new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventInfo.Label.MaxWaitList") }));
                }
            }

            return results;
        }

        /// <summary>
        /// Runs only when location, start and end are all set. For each location medium it checks
        /// whether the location's quantity is smaller than the amount already booked plus this
        /// event's requested amount. It adds at most one error.
        /// </summary>
        public IEnumerable<ValidationResult> ValidateMediaBooking(ValidationContext validationContext, AppUser currentUser)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            if(TrainingLocationID != null)
            {
                if (StartDate != null)
                {
                    if (EndDate != null)
                    {
                        var mediaOverbookingCheckResult = BOTraining.CheckTrainingLocationMediaOverbooking(TrainingLocationID.Value, StartDate.Value, EndDate.Value, this.Id);
                        if(mediaOverbookingCheckResult != null)
                        {
                            foreach (DataRow row in mediaOverbookingCheckResult.Rows)
                            {
                                // A missing location quantity defaults to int.MaxValue, which
                                // places no limit on that medium.
                                int sumLocationMedia = WELRODOR.Utils.CommonHelper.GetInt(row["sumLocationMedia"], int.MaxValue);
                                int sumMedia = WELRODOR.Utils.CommonHelper.GetInt(row["sumMedia"], 0);
                                Guid? PossibleId = WELRODOR.Utils.CommonHelper.GetGuidNullable(row["id"]);
                                // Only media that this event requests are compared. Example: a
                                // location quantity of 10, 8 already booked and 3 requested gives
                                // 10 < 11, which is an error.
                                if (PossibleId.HasValue && this.Media.ContainsKey(PossibleId.Value) && sumLocationMedia < sumMedia + this.Media[PossibleId.Value])
                                {
                                    results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.LocationMediaOverlapping"),
                                        new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.LocationMediaOverlapping") }));
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        public void UpdateSeats(AppUser currentUser)
        {
            // Rows with a null or negative seatCount are dropped, so they never become keys in
            // Seats.
            var ous = BOTraining.GetTrainingSeatsCountOrgUnit(currentUser.MandantId, this.Id, this.TrainingTitleID, currentUser, true).AsEnumerable().Where(row=>row.Field<int?>("seatCount").HasValue && row.Field<int?>("seatCount").Value >= 0);

            Seats.Clear();
            foreach (var row in ous)
            {
                this.Seats.Add(row.Field<Guid>("id"), row.Field<int>("seatCount"));
            }
            // A separate copy, so later edits to Seats leave this snapshot unchanged.
            _originalSeats = new Dictionary<Guid, int>(this.Seats);
        }

        public int InitializeTag(AppUser currentUser, Guid trainingTitleId)
        {
            int iResult = 0;

            // TrainingTitleID is set even when no tag pattern is configured.
            this.TrainingTitleID = trainingTitleId;
            if (currentUser != null && !String.IsNullOrEmpty(currentUser.Mandator.TrainingAutoTagPattern))
            {
                try
                {
                    // Any failure while loading the title or building the tag is logged below, and
                    // Tag keeps its previous value.
                    DataRow title = BOTraining.SelectTitle(this.TrainingTitleID, null);

                    // The start date, or the current time when no start is set, is passed to the
                    // tag template.
                    DateTime contractDate = (this.StartDate.HasValue) ? this.StartDate.Value : DateTime.Now;
                    string strTagTemplateForTrainings = BOTraining.GetTagTemplateForTrainings(currentUser, contractDate, title.IsNull("tag") ? string.Empty : title["tag"].ToString());

                    this.Tag = BOTraining.GetNextPossibleTrainingEventTagCount(strTagTemplateForTrainings);
                }
                catch (Exception ex)
                {
                    log.Error("Error trying to format Training Event Tag Suggestion", ex);
                }

            }

            return iResult;
        }

        public void InitializeCreation(Guid trainingTitleId, Mandator mandator)
        {
            // Fields checked for emptiness (learning type, learning content, title, Tag2,
            // duration) are only filled when empty. The other fields copied from the title row are
            // always overwritten.
            this.TrainingTitleID = trainingTitleId;
            DataRow dataRow = BOTraining.SelectTitle(TrainingTitleID, null);
            EducationTimeFromTitle = Convert.ToInt32(dataRow["educationTime"]);
            // The workflow column is cast directly to the enum. The cast throws when the column
            // holds no value.
            CurrentWorkflow = (BOTraining.WorkflowType)dataRow["workflow"];
            if (!LearningTypeId.HasValue)
            {
                LearningTypeId = dataRow["learningType_id"] as int?;
            }
            if (String.IsNullOrEmpty(LearningContent))
            {
                LearningContent = dataRow["learningContent"] as string;
            }
            if (String.IsNullOrEmpty(Title))
            {
                Title = dataRow["Title"] as string;
            }

            if (string.IsNullOrEmpty(Tag2))
            {
                // Tag2 comes from the title only when the mandator setting enables this copy.
                var veldabexSettings = new VeldabexSettings(mandator.GetSetting);
                if (veldabexSettings.AdminTool.DefaultValues.CopyTrainingTitleTag2ToTrainingEvent == true)
                {
                    Tag2 = dataRow["tag2"] as string; 
                }
            }

            if (!dataRow.IsNull("calendarColor"))
                _calendarColor = Color.FromArgb((int)dataRow["calendarColor"]);

            // The flag is stored as an integer, and only 1 means true. A missing value counts as
            // 0.
            _onlyQualifiedTrainersAllowed = WELRODOR.Utils.CommonHelper.GetInt(dataRow["onlyQualifiedTrainersAllowed"],0)==1;

            TitleForLearners = DbUtil.GetColumnValue(dataRow, BOItems.Columns.TitleForLearnersAdmin, string.Empty);

            if (!DurationMinutes.HasValue)
            {
                DurationMinutes = dataRow["durationMinutes"] as int?;
            }
            MailAddresses = dataRow["notificationMailAddresses"] as string;
            // Only event-workflow trainings become catalog-visible and take costs, cancellation
            // policy, requirements and the waiting-list flag from the title.
            if (CurrentWorkflow == BOTraining.WorkflowType.Event)
            {
                IsAvailableForEduCatalog = true;
                Costs = dataRow.Field<decimal?>(BOItems.Columns.Costs);
                CancellationPolicy = dataRow.Field<string>(BOItems.Columns.CancellationPolicy);
                Requirements = dataRow.Field<string>(BOItems.Columns.Requirements);
                IsWaitingListAutomaticallyAdvanced = WELRODOR.Utils.CommonHelper.GetBool(dataRow["isWaitingListAutomaticallyAdvanced"], false);
            }
            if (!dataRow.IsNull("infoUrl"))
            {
                InfoUrl = dataRow["infoUrl"] as string;
            }
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy, so reference fields such as Seats and _agenda
            // are shared between the original and the clone.
            return MemberwiseClone();
        }

        public Right GetRelatedGlobalRight(AppUser appUser)
        {
            // The result is cached in _relatedGlobalRight. When the title has no row the cache
            // stays null, so each call queries again and returns Right.none.
            if (!_relatedGlobalRight.HasValue)
            {
                var dataRow = BOItems.GetCurrentTrainingTitleGlobalRight(this.TrainingTitleID, appUser);
                this._relatedGlobalRight = dataRow == null ? null : (Right?)(Right)(int)dataRow["right_global"] ;
            }
            if (!_relatedGlobalRight.HasValue)
            {
                return Right.none;
            }
            return _relatedGlobalRight.Value;
        }

        public Dictionary<Guid, Right> GetRelatedOrganisationUnitsRights(AppUser appUser)
        {
            if (this._relatedOrganisationUnitsRights == null)
            {
                // Loaded once per instance and then reused on later calls.
                this._relatedOrganisationUnitsRights = BOItems.GetAssignedItemOrganisationUnitsPermissions(this.TrainingTitleID).Value;
            }
            return _relatedOrganisationUnitsRights;
        }

        public void TakeAuthorizationOfRelatedItem(AppUser appUser)
        {
            // The event takes the title's global right. Its org-unit permissions become the
            // intersection of its own and the title's permissions.
            this.Authorization.Global = this.GetRelatedGlobalRight(appUser);
            var intersectionOUPC = Veldabex.BizObjects.Authorization.Authorization.GetIntersectionOfItemOUsRights(this.Authorization.OrganisationUnitsPermissions,
                this.GetRelatedOrganisationUnitsRights(appUser));
            this.Authorization.OrganisationUnitsPermissions = intersectionOUPC;
        }

        void LoadTrainingEventAgenda()
        {
            // Without a protocol type or without both dates, the agenda is left unchanged.
            if (ProtocolType == null) return;

            if (this.EndDate.HasValue && this.StartDate.HasValue)
            {
                int dayCount = DayCountFromStartEndDate;

                for (int i = 0; i < dayCount; i++)
                {
                    if (!_agenda.ContainsKey(i))
                    {
                        // Days of an unsaved event are created with Guid.Empty as the event id.
                        _agenda[i] = new TrainingEventAgendaDay(this.Id.HasValue ? this.Id.Value : Guid.Empty, i);
                    }
                    // The first day is marked active and starts at the event start time. With a
                    // one-day span this branch wins, so the end time is not used.
                    if (i == 0)
                    {
                        _agenda[i].IsActive = true;
                        if (!_agenda[i].StartTime.HasValue)
                            _agenda[i].StartTime = this.StartDate.Value.TimeOfDay;
                    }
                    else if (i == dayCount - 1)
                    {
                        // The last day is marked active and, when no start time is set, uses the
                        // end date's time of day.
                        _agenda[i].IsActive = true;
                        if (!_agenda[i].StartTime.HasValue)
                            _agenda[i].StartTime = this.EndDate.Value.TimeOfDay;
                    }
                    else if (!_agenda[i].StartTime.HasValue)
                    {
                        // Middle days keep their own time or get the default start time.
                        _agenda[i].StartTime = _trainingAgendaDayDefaultStartTime;
                    }
                }

                if (!_agendaDataLoaded)
                {
                    if (this.Id.HasValue)
                    {
                        // Stored days replace the generated ones wholesale, including their
                        // IsActive and StartTime values, but only for indexes inside the current
                        // span.
                        var trainingEventAgendaDays = BOTrainingAgendaDay.SelectDays(this.Id.Value);
                        if (trainingEventAgendaDays != null && trainingEventAgendaDays.Count > 0)
                        {
                            foreach (var trainingEventAgendaDay in trainingEventAgendaDays)
                            {
                                if (_agenda.ContainsKey(trainingEventAgendaDay.OrderId))
                                {
                                    _agenda[trainingEventAgendaDay.OrderId] = trainingEventAgendaDay;
                                }
                            }
                        }

                        // The flag is set only when an Id exists, so an unsaved event loads stored
                        // days on a later call after it is saved.
                        _agendaDataLoaded = true;
                    }
                }
            }
        }
        
        public Core.Result UpdateTeamsMeeting(AppUser currentUser)
        {
            // Updates only Teams or hybrid events that are open, saved and not yet started. Any
            // other case returns Ok without calling the service.
            if((this.IsMsTeams || this.IsHybrid) 
                && !this.IsClosed
                && this.Id.HasValue
                && this.StartDate.Value >= DateTime.Now)
            {
                // This default remains when an exception matches neither pattern below, and it
                // leads to the generic failure message.
                var result = Core.Result.Fail("Uknown error");

                try
                {
                    // The async update runs on the thread pool while this thread blocks on Result.
                    // Task.Result wraps exceptions in an AggregateException, which is why the
                    // service error is read from InnerException.
                    result = Task.Run(async () => { 
                        return await OnlineMeetingManager.UpdateOnlineMeeting(currentUser.VeldabexSettings.Features.MSTeams, this);
                    }).Result;                       
                }
                catch(Exception ex)
                {
                    log.Error($"Failed to update onlineMeeting",ex);

                    if(ex.InnerException is ServiceException serviceEx && serviceEx.Message.Contains("Assigning 'presenter' or 'coorganizer' role to non AAD attendees is not allowed"))
                    {
                        return Core.Result.Fail(currentUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.TrainerNotAAD"));
                    }
                    
                    if(ex.InnerException is ServiceException serviceException && serviceException.Message.Contains("Message:"))
                    {                        
                        // Returns the text between "Message:" and the next period. Example: "Code:
                        // X Message: Bad attendee. More" gives " Bad attendee".
                        return Core.Result.Fail(serviceException.Message.Substring(serviceException.Message.IndexOf("Message:") + "Message:".Length, serviceException.Message.IndexOf(".", serviceException.Message.IndexOf("Message:")) - serviceException.Message.IndexOf("Message:") - "Message:".Length));
                    }
                }

                // A failed result that mentions AAD is mapped to the localized message about
                // trainers outside AAD.
                if (result.Failure && result.Error.Contains("AAD"))
                {
                    return Core.Result.Fail(currentUser.ResourceString("AdminTool.Inhalt.Trainings.PublishTraining.MSTeams.TrainerNotAAD"));
                }

                if (result.Success && !String.IsNullOrEmpty(result.Warning))
                {
                    log.Warn($"Online meeting update succeeded, but with warning: {result.Warning}");
                }


                // Any other failure becomes the mandator's generic update-failed message, and the
                // service's own error text is not returned.
                if (!result.Success)
                {
                    return Core.Result.Fail(currentUser.Mandator.ResourceString("AdminTool.Inhalt.Trainings.MSTeams.UpdateFailed"));
                }
            }

            return Core.Result.Ok();
        }
    }
}
