/*
 * Gives training view models value-style equality and adds a few data helpers for trainings. Five
 * static comparer instances are created once and shared. The event comparer checks its agenda days
 * through a day comparer, which checks each day's agenda entries through an entry comparer, so a
 * change deep inside an agenda makes two events unequal. Each Equals returns early for the same
 * reference, a null or a different runtime type before it compares fields. GetUserOpenFeedbacks
 * turns query rows into learner tiles, and two Dapper queries look up assigned trainers and copy a
 * trainer's external link onto matching upcoming trainings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.Mime;
using System.Web;
using System.Web.UI;
using Dapper;
using log4net;
using log4net.Util;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Linker;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.ViewModel.DTO.React;
using Veldabex.Web.UI.ViewModel.DTO.React;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using System.Security.Cryptography.X509Certificates;

namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
        /// <summary>
        /// log4net logger named after the BOTraining type; as a static field it is shared by every
        /// part of the partial class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOTraining));

        #region comparers

        /// <summary>
        /// The comparer classes below hold no fields of their own, so one static instance of each
        /// can be shared by all callers and threads.
        /// </summary>
        private static readonly IEqualityComparer<TrainingEventModel> TrainingEventViewComparerInstance =
            new TrainingEventViewEqualityComparer();

        private static readonly IEqualityComparer<TrainingEventModel.TrainingEventAgendaDay>
            TrainingEventDayViewComparerInstance = new TrainingEventDayViewEqualityComparer();

        private static readonly IEqualityComparer<TrainingEventModel.TrainingEventAgendaEntry>
            TrainingEventAgendaViewComparerInstance = new TrainingEventAgendaViewEqualityComparer();

        private static readonly IEqualityComparer<TrainingTitleModel> TrainingTitleViewComparerInstance =
            new TrainingTitleViewEqualityComparer();

        private static readonly IEqualityComparer<TrainingEventMainFocusModel> TrainingMainFocusComparerInstance =
            new TrainingMainFocusComparer();

        /// <summary>
        /// Compares two TrainingEventModel objects by their base item view data plus every event
        /// field listed below. It suits change detection, where two separately loaded copies of the
        /// same event must count as equal.
        /// </summary>
        private sealed class TrainingEventViewEqualityComparer : IEqualityComparer<TrainingEventModel>
        {
            public bool Equals(TrainingEventModel x, TrainingEventModel y)
            {
                // Same reference, including both null, is equal; after this check a single null
                // means the two are unequal.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }

                if (ReferenceEquals(y, null))
                {
                    return false;
                }

                // Runtime types must match exactly, so a derived model never equals a base model,
                // even when every compared field is the same.
                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                // The shared base-item comparison runs first, and && stops at the first mismatch,
                // so cheap checks placed early save later dictionary and list walks. Nullable
                // ints, strings, lists, dictionaries and GUIDs go through the ValueEquality
                // helpers, and the remaining members use ==. The agendas dictionary compares its
                // int keys with default equality and its day values with
                // TrainingEventDayViewComparer, so it recurses into agenda content.
                return ItemComparer.ViewComparer.Equals(x, y) &&
                       ValueEquality.AreNullableIntsEqual(x.ActivityId, y.ActivityId) &&
                       ValueEquality.AreNullableIntsEqual(x.AutoInvitationWeeks, y.AutoInvitationWeeks) &&
                       ValueEquality.AreNullableIntsEqual(x.EmailReminderHours, y.EmailReminderHours) &&
                       ValueEquality.AreNullableIntsEqual(x.AutoReleaseWeeks, y.AutoReleaseWeeks) &&
                       x.EducationTimeFromTitle == y.EducationTimeFromTitle &&
                       x.EducationTime == y.EducationTime &&
                       x.BookedAllMandatorsUserCount == y.BookedAllMandatorsUserCount &&
                       x.BookedUserCount == y.BookedUserCount &&
                       ValueEquality.AreNullableIntsEqual(x.BufferAfter, y.BufferAfter) &&
                       ValueEquality.AreNullableIntsEqual(x.BufferBefore, y.BufferBefore) &&
                       x.CalendarColor == y.CalendarColor &&
                       ValueEquality.AreDictionariesEqual(x.ContactPersons, y.ContactPersons) &&
                       ValueEquality.AreStringsEqual(x.CourseUnits, y.CourseUnits) &&
                       x.CurrentWorkflow == y.CurrentWorkflow &&
                       x.Deleted == y.Deleted &&
                       x.EndDate == y.EndDate &&
                       ValueEquality.AreNullableIntsEqual(x.GroupId, y.GroupId) &&
                       x.HasRoomBookings == y.HasRoomBookings &&
                       ValueEquality.AreStringsEqual(x.HintsForParticipants, y.HintsForParticipants) &&
                       ValueEquality.AreListsEqual(x.Hotels, y.Hotels) &&
                       ValueEquality.AreNullableGuidsEqual(x.Id, y.Id) &&
                       x.InheritEducationTime == y.InheritEducationTime &&
                       x.IsArchived == y.IsArchived &&
                       x.IsCancelled == y.IsCancelled &&
                       x.IsClosed == y.IsClosed &&
                       x.IsHiddenFromLearners == y.IsHiddenFromLearners &&
                       x.IsMicroTraining == y.IsMicroTraining &&
                       x.IsPublished == y.IsPublished &&
                       x.IsMsTeams == y.IsMsTeams &&
                       x.IsHybrid == y.IsHybrid &&
                       x.IsVirtual == y.IsVirtual &&
                       x.LocationChanged == y.LocationChanged &&
                       ValueEquality.AreStringsEqual(x.LatestBookingDate, y.LatestBookingDate) &&
                       ValueEquality.AreStringsEqual(x.LatestCancellation, y.LatestCancellation) &&
                       ValueEquality.AreStringsEqual(x.Location, y.Location) &&
                       ValueEquality.AreStringsEqual(x.ExternalLink, y.ExternalLink) &&
                       ValueEquality.AreStringsEqual(x.ExternalLinkLabel, y.ExternalLinkLabel) &&
                       x.MultiAssignment == y.MultiAssignment &&
                       ValueEquality.AreStringsEqual(x.MailAddresses, y.MailAddresses) &&
                       ValueEquality.AreNullableGuidsEqual(x.MainFocusId, y.MainFocusId) &&
                       ValueEquality.AreNullableIntsEqual(x.MaxWaitList, y.MaxWaitList) &&
                       ValueEquality.AreDictionariesEqual(x.Media, y.Media) &&
                       ValueEquality.AreStringsEqual(x.OrganizationalInfo, y.OrganizationalInfo) &&
                       ValueEquality.AreNullableGuidsEqual(x.OrganizerId, y.OrganizerId) &&
                       ValueEquality.AreStringsEqual(x.Participants, y.Participants) &&
                       ValueEquality.AreNullableIntsEqual(x.RoomSize, y.RoomSize) &&
                       ValueEquality.AreListsEqual(x.Rooms, y.Rooms) &&
                       x.ShowAppointmentInEducationCard == y.ShowAppointmentInEducationCard &&
                       x.ExpectationMandatory == y.ExpectationMandatory &&
                       x.ShowInAppointmentsCalendar == y.ShowInAppointmentsCalendar &&
                       ValueEquality.AreDictionariesEqual(x.Seats, y.Seats) &&
                       x.SortOrder == y.SortOrder &&
                       x.StartDate == y.StartDate &&
                       x.Status == y.Status &&
                       x.MinParticipants == y.MinParticipants &&
                       ValueEquality.AreListsEqual(x.Trainers, y.Trainers) &&
                       ValueEquality.AreDictionariesEqual(x.TrainersVirtualSessionCodes,
                           y.TrainersVirtualSessionCodes) &&
                       ValueEquality.AreDictionariesEqual(x.TrainingEventAgendas, y.TrainingEventAgendas,
                           EqualityComparer<int>.Default, TrainingEventDayViewComparer) &&
                       ValueEquality.AreNullableGuidsEqual(x.TrainingLocationID, y.TrainingLocationID) &&
                       ValueEquality.AreNullableGuidsEqual(x.TrainingTitleID, y.TrainingTitleID) &&
                       ValueEquality.AreStringsEqual(x.VirtualSessionCode, y.VirtualSessionCode) &&
                       ValueEquality.AreStringsEqual(x.VisibleUntil, y.VisibleUntil) &&
                       x.HasOvernightInformation == y.HasOvernightInformation &&
                       x.IsWaitingListAutomaticallyAdvanced == y.IsWaitingListAutomaticallyAdvanced &&
                       x.HasEducationTimePrecondition == y.HasEducationTimePrecondition &&
                       x.DurationMinutes == y.DurationMinutes;
            }

            /// <summary>
            /// Equal events must give equal hashes, so only members that Equals also compares go
            /// into the mix. A null Nullable&lt;T&gt; hashes to 0, and GetValueOrDefault also turns
            /// null into 0, so null and 0 hash alike. That only adds collisions and never breaks
            /// consistency. A null argument is not guarded and ends in an exception on member
            /// access.
            /// </summary>
            public int GetHashCode(TrainingEventModel obj)
            {
                // Strings, lists and dictionaries are hashed by content through HashUtilities
                // rather than by reference, matching the content comparison in Equals. Enums are
                // cast to int, and plain int members such as SortOrder are passed in directly as
                // their own hash values.
                return HashUtilities.CombineHashCodes(
                ItemComparer.ViewComparer.GetHashCode(obj),
                obj.ActivityId.GetHashCode(),
                obj.AutoInvitationWeeks.GetHashCode(),
                obj.EmailReminderHours.GetValueOrDefault(),
                obj.AutoReleaseWeeks.GetHashCode(),
                obj.EducationTimeFromTitle,
                obj.EducationTime,
                obj.MinParticipants.GetValueOrDefault(),
                obj.BookedAllMandatorsUserCount,
                obj.BookedUserCount,
                obj.BufferAfter.GetHashCode(),
                obj.BufferBefore.GetHashCode(),
                obj.CalendarColor.GetHashCode(),
                HashUtilities.HashDictionaryValues(obj.ContactPersons),
                HashUtilities.HashString(obj.CourseUnits),
                (int) obj.CurrentWorkflow,
                obj.Deleted.GetHashCode(),
                obj.EndDate.GetHashCode(),
                HashUtilities.HashString(obj.ExternalLink),
                HashUtilities.HashString(obj.ExternalLinkLabel),
                obj.GroupId.GetHashCode(),
                obj.HasRoomBookings.GetHashCode(),
                HashUtilities.HashString(obj.HintsForParticipants),
                HashUtilities.HashEnumerableValues(obj.Hotels),
                obj.Id.GetHashCode(),
                obj.InheritEducationTime.GetHashCode(),
                obj.IsArchived.GetHashCode(),
                obj.IsCancelled.GetHashCode(),
                obj.IsClosed.GetHashCode(),
                obj.IsHiddenFromLearners.GetHashCode(),
                obj.IsMicroTraining.GetHashCode(),
                obj.IsPublished.GetHashCode(),
                obj.IsMsTeams.GetHashCode(),
                obj.IsHybrid.GetHashCode(),
                obj.IsVirtual.GetHashCode(),
                obj.LocationChanged.GetHashCode(),
                HashUtilities.HashString(obj.LatestBookingDate),
                HashUtilities.HashString(obj.LatestCancellation),
                HashUtilities.HashString(obj.Location),
                obj.MultiAssignment.GetHashCode(),
                HashUtilities.HashString(obj.MailAddresses),
                obj.MainFocusId.GetHashCode(),
                obj.MaxWaitList.GetHashCode(),
                HashUtilities.HashDictionaryValues(obj.Media),
                HashUtilities.HashString(obj.OrganizationalInfo),
                obj.OrganizerId.GetHashCode(),
                HashUtilities.HashString(obj.Participants),
                obj.RoomSize.GetHashCode(),
                HashUtilities.HashEnumerableValues(obj.Rooms),
                obj.ShowAppointmentInEducationCard.GetHashCode(),
                obj.ExpectationMandatory.GetHashCode(),
                obj.ShowInAppointmentsCalendar.GetHashCode(),
                HashUtilities.HashDictionaryValues(obj.Seats),
                obj.SortOrder,
                obj.StartDate.GetHashCode(),
                (int) obj.Status,
                HashUtilities.HashEnumerableValues(obj.Trainers),
                HashUtilities.HashDictionaryValues(obj.TrainersVirtualSessionCodes),
                HashUtilities.HashDictionaryValues(obj.TrainingEventAgendas,
                    EqualityComparer<int>.Default.GetHashCode, TrainingEventDayViewComparer.GetHashCode),
                obj.TrainingLocationID.GetHashCode(),
                obj.TrainingTitleID.GetHashCode(),
                HashUtilities.HashString(obj.VirtualSessionCode),
                HashUtilities.HashString(obj.VisibleUntil),
                obj.HasOvernightInformation.GetHashCode(),
                obj.IsWaitingListAutomaticallyAdvanced.GetHashCode(),
                    obj.HasEducationTimePrecondition.GetHashCode(),
                obj.DurationMinutes.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Compares agenda days by active flag, start time, owning training and the entries in the
        /// day's agenda.
        /// </summary>
        private sealed class TrainingEventDayViewEqualityComparer : IEqualityComparer<TrainingEventModel.TrainingEventAgendaDay>
        {
            public bool Equals(TrainingEventModel.TrainingEventAgendaDay x, TrainingEventModel.TrainingEventAgendaDay y)
            {
                // Same guard sequence as the event comparer: identical reference, then null on
                // either side, then exact runtime type.
                if (ReferenceEquals(x, y)) { return true; }

                if (ReferenceEquals(x, null)) { return false; }

                if (ReferenceEquals(y, null)) { return false; }

                if (x.GetType() != y.GetType()) { return false; }

                // Only the Agenda dictionary's values are compared, not its keys. They are copied
                // into lists and passed to AreListsEqual with the entry comparer. A null Agenda on
                // either side throws when .Values is read.
                return x.IsActive == y.IsActive &&
                       ValueEquality.AreListsEqual(x.Agenda.Values.ToList(), y.Agenda.Values.ToList(),
                           TrainingEventAgendaViewComparer) &&
                       x.StartTime == y.StartTime &&
                       x.TrainingId == y.TrainingId;
            }

            /// <summary>
            /// Hashes only three of the four fields that Equals compares, so equal days always hash
            /// alike. Days that differ only in their agenda entries share a hash, which is allowed
            /// and just leaves the final decision to Equals.
            /// </summary>
            public int GetHashCode(TrainingEventModel.TrainingEventAgendaDay obj)
            {
                return HashUtilities.CombineHashCodes(obj.IsActive.GetHashCode(), obj.StartTime.GetHashCode(),
                    obj.TrainingId.GetHashCode());
            }
        }

        /// <summary>
        /// Compares single agenda entries field by field, covering scoring flag, texts, units,
        /// credit points, duration, order and start time.
        /// </summary>
        private sealed class TrainingEventAgendaViewEqualityComparer : IEqualityComparer<TrainingEventModel.TrainingEventAgendaEntry>
        {
            public bool Equals(TrainingEventModel.TrainingEventAgendaEntry x, TrainingEventModel.TrainingEventAgendaEntry y)
            {
                // Same reference, null and runtime type guards as the other comparers, in the same
                // order.
                if (ReferenceEquals(x, y)) { return true; }

                if (ReferenceEquals(x, null)) { return false; }

                if (ReferenceEquals(y, null)) { return false; }

                if (x.GetType() != y.GetType()) { return false; }

                // CourseUnits and CreditPoints are passed through Convert.ToDecimal before
                // comparison, so both values are compared as decimals whatever their declared
                // type.
                return x.IsScorable == y.IsScorable &&
                       ValueEquality.AreStringsEqual(x.Competence, y.Competence) &&
                       ValueEquality.AreStringsEqual(x.Content, y.Content) &&
                       ValueEquality.AreNullableDecimalsEqual(Convert.ToDecimal(x.CourseUnits), Convert.ToDecimal(y.CourseUnits)) &&
                       ValueEquality.AreNullableDecimalsEqual(Convert.ToDecimal(x.CreditPoints), Convert.ToDecimal(y.CreditPoints)) &&
                       x.Duration == y.Duration &&
                       ValueEquality.AreStringsEqual(x.Target, y.Target) &&
                       ValueEquality.AreStringsEqual(x.Media, y.Media) &&
                       x.OrderId == y.OrderId &&
                       x.StartTime == y.StartTime &&
                       ValueEquality.AreStringsEqual(x.Topic, y.Topic);
            }

            /// <summary>
            /// Combines the hash of each member that Equals compares. Texts go through HashString,
            /// and Duration and OrderId are used directly as int hash values.
            /// </summary>
            public int GetHashCode(TrainingEventModel.TrainingEventAgendaEntry obj)
            {
                return HashUtilities.CombineHashCodes(obj.IsScorable.GetHashCode(), HashUtilities.HashString(obj.Competence),
                    HashUtilities.HashString(obj.Content), obj.CourseUnits.GetHashCode(), obj.CreditPoints.GetHashCode(),
                    obj.Duration,
                    HashUtilities.HashString(obj.Target), HashUtilities.HashString(obj.Media), obj.OrderId,
                    obj.StartTime.GetHashCode(),
                    HashUtilities.HashString(obj.Topic));
            }
        }

        private sealed partial class TrainingTitleViewEqualityComparer : IEqualityComparer<TrainingTitleModel>
        {
            /// <summary>
            /// Compares training titles by base item view data, descriptive texts, scheduling and
            /// feedback settings, and the title's ID lists. TypeId is cast to int? so the nullable
            /// int helper can compare it. The annotation part is checked through
            /// BOAnnotations.ViewComparer on the same two objects.
            /// </summary>
            public bool Equals(TrainingTitleModel x, TrainingTitleModel y)
            {
                // Guard order as above: identical reference is equal, then a single null or a
                // differing runtime type is unequal.
                if (ReferenceEquals(x, y)) { return true; }

                if (ReferenceEquals(x, null)) { return false; }

                if (ReferenceEquals(y, null)) { return false; }

                if (x.GetType() != y.GetType()) { return false; }

                return ItemComparer.ViewComparer.Equals(x, y) &&
                       ValueEquality.AreStringsEqual(x.Contents, y.Contents) &&
                       ValueEquality.AreStringsEqual(x.Target, y.Target) &&
                       ValueEquality.AreStringsEqual(x.Approach, y.Approach) &&
                       ValueEquality.AreStringsEqual(x.Area, y.Area) &&
                       ValueEquality.AreStringsEqual(x.Participants, y.Participants) &&
                       ValueEquality.AreStringsEqual(x.ParticipantCount, y.ParticipantCount) &&
                       ValueEquality.AreStringsEqual(x.Duration, y.Duration) &&
                       x.DurationMinutes == y.DurationMinutes &&
                       ValueEquality.AreStringsEqual(x.Trainers, y.Trainers) &&
                       ValueEquality.AreNullableIntsEqual(x.MaxEventDurationDays, y.MaxEventDurationDays) &&
                       x.CalendarColor == y.CalendarColor &&
                       ValueEquality.AreNullableGuidsEqual(x.FeedbackId, y.FeedbackId) &&
                       x.InvitationMailTemplateId == y.InvitationMailTemplateId &&
                       ValueEquality.AreNullableGuidsEqual(x.ProtocolTypeId, y.ProtocolTypeId) &&
                       ValueEquality.AreStringsEqual(x.Department, y.Department) &&
                       ValueEquality.AreNullableIntsEqual((int?) x.TypeId, (int?) y.TypeId) &&
                       x.CanRescore == y.CanRescore &&
                       x.IsArchived == y.IsArchived &&
                       ValueEquality.AreListsEqual(x.MainFocusIds, y.MainFocusIds) &&
                       BOAnnotations.ViewComparer.Equals(x, y) &&
                       ValueEquality.AreListsEqual(x.SubjectIds, y.SubjectIds) &&
                       ValueEquality.AreListsEqual(x.AssignedMandators, y.AssignedMandators) &&
                       ValueEquality.AreStringsEqual(x.Objective, y.Objective) &&
                       ValueEquality.AreStringsEqual(x.MailAddresses, y.MailAddresses) &&
                       x.OnlyQualifiedTrainersAllowed == y.OnlyQualifiedTrainersAllowed &&
                       x.IsWaitingListAutomaticallyAdvanced == y.IsWaitingListAutomaticallyAdvanced &&
                       ValueEquality.AreNullableIntsEqual(x.EndFeedbackReminderMonths, y.EndFeedbackReminderMonths) &&
                       x.AllowReservation == y.AllowReservation &&
                       ValueEquality.AreNullableGuidsEqual(x.EventFeedbackId, y.EventFeedbackId) &&
                       ValueEquality.AreNullableIntsEqual(x.EventFeedbackStartWeeks, y.EventFeedbackStartWeeks) &&
                       ValueEquality.AreNullableIntsEqual(x.EventFeedbackRepeatWeeks, y.EventFeedbackRepeatWeeks) &&
                       ValueEquality.AreNullableIntsEqual(x.EventFeedbackEndMonths, y.EventFeedbackEndMonths);
            }
        }

        #endregion comparers

        /// <summary>
        /// Builds one learner-desktop tile for each training row that
        /// GetUserTrainingsWithOpenFeedback returns for this mandator and user. resourceString
        /// resolves localized texts by key. urlRoot and requestUrl are passed through to the link
        /// generator.
        /// </summary>
        public static List<TileData> GetUserOpenFeedbacks(
            Mandator mandator,
            int userId,
            string urlRoot,
            Uri requestUrl,
            Func<string, string> resourceString)
        {
            // The mandator's TrainingsRequireParticipationForPoll setting is handed to the query
            // along with the mandator and user IDs.
            DataTable openFeedbackTrainingsTable =
                GetUserTrainingsWithOpenFeedback(mandator.Id, userId, mandator.TrainingsRequireParticipationForPoll);            

            // If the table has no rows, the loop is skipped and an empty list is returned, never
            // null.
            List<TileData> itemList = new List<TileData>();
            foreach (DataRow trainingRow in openFeedbackTrainingsTable.Rows)
            {
                // The same titleForLearners column fills both fields: description gets it
                // converted from HTML to plain text, and title gets the raw value.
                TileData item = new TileData()
                {
                    hoverText = resourceString.Invoke("General.Open"),
                    textButtonIcon = "info",
                    itemType = ItemType.Training,
                    textButtonTooltip = resourceString.Invoke("LearnerDesktop.Card.GoToInfo.Tooltip"),
                    description =
                        HtmlStringTools.HtmlToPlainText(
                            DbUtil.GetColumnValue<string>(trainingRow, "titleForLearners")),
                    title = DbUtil.GetColumnValue<string>(trainingRow, "titleForLearners")
                };
                // The row's id column is read as a Guid, and its string form becomes the tile ID
                // and the ID of the linked object.
                Guid itemGuid = DbUtil.GetColumnValue<Guid>(trainingRow, "id");
                item.itemId = itemGuid.ToString(); 
                // Generates an info-page link for this training. AppUser.Get(userId) is called
                // again for every row, so the user lookup is repeated once per tile.
                var linker = LinkerFactory.CreateGenerator(new LinkSpecification
                    {
                        LinkedObjectId = item.itemId,
                        LinkedObjectType = LinkedObjectType.Training,
                        LinkType = ItemLinkType.Info,
                    }, mandator, AppUser.Get(userId), requestUrl, urlRoot, false);

                item.itemLink = linker.GenerateLink();
                // Every open-feedback tile gets the Untouched status level, whatever its progress
                // numbers are.
                item.status = new StatusBar();
                item.status.status = Web.ViewModel.DTO.React.Enums.StatusLevel.Untouched;
                // The localized tooltip gets done and needed feedback counts as format arguments
                // {0} and {1}. For example, a row with doneFeedbacks 1 and neededFeedbacks 3 fills
                // {0} with 1 and {1} with 3.
                item.status.text = String.Format(resourceString.Invoke("LearnerDesktop.Feedbacks.Progress.Tooltip"),
                    DbUtil.GetColumnValue<int>(trainingRow, "doneFeedbacks", 0),
                    DbUtil.GetColumnValue<int>(trainingRow, "neededFeedbacks", 0)
                );
                var pictogramList = new List<Pictogram>();
                // A single time-restriction pictogram shows the row's availableFrom to availableTo
                // range, formatted by DateRangeFormatter.
                pictogramList.Add(new Pictogram()
                {
                    className = Web.ViewModel.DTO.React.Enums.SpriteIconName.TimeRestriction.ToString(),
                    text = DateRangeFormatter.FormatDateRange(trainingRow, "availableFrom", "availableTo"),
                    tooltipText = resourceString.Invoke("LearnerDesktop.Item.InfoPage.ToolTip.DateAndlocation")
                });
                item.pictograms = pictogramList;
                itemList.Add(item);
            }
            return itemList;
        }
        /// <summary>
        /// Returns true only when the training has at least one row in tblTrainingsTrainers and is
        /// not a micro training.
        /// </summary>
        public static bool HasTrainerAssigned(Guid trainingId)
        {

            // The using block disposes the connection on return or on an exception, so each call
            // opens and closes its own connection.
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // The NOT EXISTS clause makes the count 0 for a training with isMicroTraining = 1.
                // A micro training with two trainers therefore counts 0 and reports false. Dapper
                // binds @trainingId from the anonymous object, so both uses of it refer to the
                // same value.
                var count = connection.ExecuteScalar<int>(
                    @"
                    SELECT COUNT(*) FROM tblTrainingsTrainers 
                    WHERE tblTrainingsTrainers.training_id = @trainingId
                    AND NOT EXISTS(SELECT * FROM tbltrainings WHERE id = @trainingId AND isMicroTraining = 1)
                ",
                    new { trainingId });
                // Any positive count means a trainer is assigned. A training ID that matches no
                // row yields 0 and false.
                return count > 0;
            }
        }
        
        /// <summary>
        /// Writes externalLink onto every training that has not ended yet, whose first trainer
        /// (sortOrder 1) is the given trainer, and that has none of the virtual, hybrid, Teams or
        /// micro flags set. It returns the number of rows updated.
        /// </summary>
        public static int UpdateTrainingExternalLinkByTrainerTeamslink(Guid trainerId, string externalLink)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // The current time comes from GETDATE on the database server, not from the
                // application clock. A training whose endDate equals that moment is not updated
                // because the comparison is strict. Trainings where this trainer sits at any
                // sortOrder other than 1 are left alone.
                var count = connection.Execute(
                    @"
                    DECLARE @currentDate DATETIME
                    SET @currentDate = GETDATE()
                    UPDATE tbltrainings 
                    SET externalLink = @externalLink 
                    WHERE endDate > @currentDate and
                    exists(select 1 from tblTrainingsTrainers tt where tt.training_id = tblTrainings.id and tt.sortOrder = 1 and tt.trainer_id = @trainerId)
                    and isVirtual = 0
                    and isHybrid = 0
                    and isMsTeams = 0
                    and isMicroTraining = 0
                ", 
                    new { trainerId, externalLink });
                // Execute returns the affected row count, so 0 means no training matched; that is
                // not treated as an error.
                return count;
            }
        }
    }
}
