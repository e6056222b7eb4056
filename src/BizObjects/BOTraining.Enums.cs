/*
 * Nested types of BOTraining: two equality comparers for training models, enums for sort orders,
 * workflows, training and event types, status counters, booking states, list filters,
 * notifications, overnight stays and hybrid attendance, and a holder of column-name strings. The
 * title comparer folds many title fields into one hash through HashUtilities, starting from a
 * shared item view comparer. The main-focus comparer settles references, nulls and runtime types
 * itself before deferring to a shared object view comparer. Enums without explicit numbers take
 * their values from declaration order, so reordering or inserting members changes the integers
 * behind them.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.Comparers;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
        private sealed partial class TrainingTitleViewEqualityComparer : IEqualityComparer<TrainingTitleModel>
        {
            /// <summary>
            /// Builds the hash by starting from ItemComparer.ViewComparer's hash of the whole
            /// object and combining it with one value per title field. Strings go through
            /// HashUtilities.HashString and collections through HashEnumerableValues. A nullable
            /// field adds 0 when empty, so a DurationMinutes of null and one of 0 both add 0. Equal
            /// titles must hash equally, so a field that takes part in this comparer's equality
            /// check should also appear in this list.
            /// </summary>
            public int GetHashCode(TrainingTitleModel obj)
            {
                return HashUtilities.CombineHashCodes(ItemComparer.ViewComparer.GetHashCode(obj),
                    HashUtilities.HashString(obj.Contents),
                    HashUtilities.HashString(obj.Target),
                    HashUtilities.HashString(obj.Approach),
                    HashUtilities.HashString(obj.Area),
                    HashUtilities.HashString(obj.Participants),
                    HashUtilities.HashString(obj.ParticipantCount),
                    HashUtilities.HashString(obj.Duration),
                    obj.DurationMinutes ?? 0,
                    HashUtilities.HashString(obj.Trainers),
                    obj.MaxEventDurationDays ?? 0,
                    obj.CalendarColor.GetHashCode(),
                    obj.FeedbackId.HasValue ? obj.FeedbackId.GetHashCode() : 0,
                    obj.InvitationMailTemplateId.GetHashCode(),
                    obj.ProtocolTypeId.HasValue ? obj.ProtocolTypeId.GetHashCode() : 0,
                    HashUtilities.HashString(obj.Department),
                    obj.TypeId.HasValue ? obj.TypeId.GetHashCode() : 0,
                    obj.CanRescore,
                    obj.IsArchived,
                    HashUtilities.HashEnumerableValues(obj.MainFocusIds),
                    BOAnnotations.ViewComparer.GetHashCode(),
                    HashUtilities.HashEnumerableValues(obj.SubjectIds),
                    HashUtilities.HashEnumerableValues(obj.AssignedMandators),
                    HashUtilities.HashString(obj.Objective),
                    HashUtilities.HashString(obj.MailAddresses),
                    obj.OnlyQualifiedTrainersAllowed,
                    obj.IsWaitingListAutomaticallyAdvanced,
                    obj.EndFeedbackReminderMonths.HasValue ? obj.EndFeedbackReminderMonths.GetHashCode() : 0,
                    obj.AllowReservation,
                    obj.EventFeedbackId.HasValue ? obj.EventFeedbackId.GetHashCode() : 0,
                    obj.EventFeedbackStartWeeks.HasValue ? obj.EventFeedbackStartWeeks.GetHashCode() : 0,
                    obj.EventFeedbackRepeatWeeks.HasValue ? obj.EventFeedbackRepeatWeeks.GetHashCode() : 0,
                    obj.EventFeedbackEndMonths.HasValue ? obj.EventFeedbackEndMonths.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Enthält alle Werte zum Sorttieren der Trainings-Events <see cref="DSEventSort"/>
        /// </summary>
        [Serializable]
        public enum SortSpec
        {
            /// <summary>
            /// kein Wert angegeben
            /// </summary>
            Undef = -1,
            /// <summary>
            /// Ascending and descending orders for a column form adjacent pairs, the even value
            /// ascending and the next odd value descending. For example, StartDateAsc is 2 and
            /// StartDateDesc is 3, both giving 1 after halving. MyTrainingsAsc (36) has no
            /// descending partner. Undef (-1) lies below the whole range.
            /// </summary>
            TitleForLearnersAsc = 0,
            TitleForLearnersDesc = 1,
            StartDateAsc = 2,
            StartDateDesc = 3,
            EndDateAsc = 4,
            EndDateDesc = 5,
            StatusCodeAsc = 6,
            StatusCodeDesc = 7,
            CreatedByAsc = 8,
            CreatedByDesc = 9,
            CreatedAsc = 10,
            CreatedDesc = 11,
            TypeAsc = 12,
            TypeDesc = 13,
            TrainerAsc = 14,
            TrainerDesc = 15,
            MandatorAsc = 16,
            MandatorDesc = 17,
            SeatCountAsc = 18,
            SeatCountDesc = 19,
            ReleasedSeatCountAsc = 20,
            ReleasedSeatCountDesc = 21,
            LocationAsc = 22,
            LocationDesc = 23,
            WorkflowAsc = 24,
            WorkflowDesc = 25,
            PublishedAsc = 26,
            PublishedDesc = 27,
            TitleForLearnersAdminAsc = 28,
            TitleForLearnersAdminDesc = 29,
            TagAsc = 30,
            TagDesc = 31,
            TrainingLocationAsc = 32,
            TrainingLocationDesc = 33,
            OrganizerAsc = 34,
            OrganizerDesc = 35,
            MyTrainingsAsc = 36
        }

        /// <summary>
        /// Sort orders for training titles, in the same even-ascending, odd-descending pairs from 0
        /// to 9, such as TypeAsc 4 and TypeDesc 5.
        /// </summary>
        [Serializable]
        public enum SortSpecForTitles
        {
            TitleAsc = 0,
            TitleDesc = 1,
            CreatorAsc = 2,
            CreatorDesc = 3,
            TypeAsc = 4,
            TypeDesc = 5,
            WorkflowAsc = 6,
            WorkflowDesc = 7,
            TitleForLearnerAsc = 8,
            TitleForLearnerDesc = 9
        }

        /// <summary>
        /// Concrete workflows run from 0 to 7. All (-1) and None (-2) sit below that range, so a
        /// check for "is a real workflow" can test for a value of at least 0.
        /// </summary>
        [Serializable]
        public enum WorkflowType
        {
            All = -1,
            Pull = 0,
            Push = 1,
            Micro = 2,
            Event = 3,
            WH = 4,
            ASA = 5,
            ILT = 6,
            VC = 7,
            None = -2
        }

        /// <summary>
        /// Unlike WorkflowType, the catch-all All here is 0, which is also the default value of an
        /// unassigned TrainingType.
        /// </summary>
        [Serializable]
        public enum TrainingType
        {
            All = 0,
            Training = 1,
            MicroTraining = 2,
            Virtual = 3,
            MSTeams = 4,
            Hybrid = 5
        }
        /// <summary>
        /// Enthält alle Werte für die "freien" Trainingsstatus
        /// </summary>
        /// <remarks>
        /// Zu "freien" Status gehören Status mit einem einheitlichen Wert für alle Trainings.
        /// Spezialstatus, d.h. wenn z.B. Trainings sowohl Wartelisten haben oder nicht, haben Zusätze wie OU für "ohne Warteliste" 
        /// oder MW für "mit Warteliste" im Namen.
        /// Für Dbnull-Status vgl. <see cref="TestStatusTotalWitoutWaitlist"/> und <see cref="TestStatusTotalWithWaitlist"/>
        /// </remarks>
        public enum TrainingStatusCount
        {
            /// <summary>
            /// Values run without gaps from 0 to 11. Each _OU counter has an even value and is
            /// directly followed by its plain counterpart, as in TT_INVITED_OU 2 and TT_INVITED 3.
            /// The pair TT_MAXWAITLIST 6 and TT_MAXWITHWAITLIST 7 breaks that naming.
            /// </summary>
            TT_BOOKED_OU = 0,
            TT_BOOKED = 1,
            TT_INVITED_OU = 2,
            TT_INVITED = 3,
            TT_WAITING_OU = 4,
            TT_WAITING = 5,
            TT_MAXWAITLIST = 6,
            TT_MAXWITHWAITLIST = 7,
            TT_PARTICIPATED_OU = 8,
            TT_PARTICIPATED = 9,
            TT_WAS_PRESENT_OU = 10,
            TT_WAS_PRESENT = 11
        }
        /// <summary>
        /// All is 0, the default value of the enum, and concrete event kinds run from 1 to 9.
        /// </summary>
        public enum EventType
        {
            All = 0,
            Schulung = 1,
            Training = 2,
            Seminar = 3,
            Coaching = 4,
            Workshop = 5,
            Veranstaltung = 6,
            Besprechung = 7,
            Praesenz = 8,
            Webinar = 9
        }
        /// <summary>
        /// The number in each name matches its value, so S27_IS_WAITING is 27. Values rise in the
        /// order declared, from S00_ANY 0 to S90_PARTICIPATED 90. A new status should keep both the
        /// name and the value in step.
        /// </summary>
        [Serializable]
        public enum BookingStatus
        {
            S00_ANY = 0,
            S10_NO_BOOKINGS = 10,
            S15_NO_EVENT_ASSIGNED = 15,
            S20_BOOKABLE = 20,
            S25_EXPIRED = 25,
            S27_IS_WAITING = 27,
            S30_BOOKED = 30,
            S40_HAS_BOOKINGS = 40,
            S50_INVITED = 50,
            S55_INVITATION_ACKNOWLEDGED = 55,
            S60_CANCELLED = 60,
            S65_TRAINING_CANCELLED = 65,
            S68_HAS_WAITLIST = 68,
            S70_FULL = 70,
            S80_FINISHED = 80,
            S82_WAS_PRESENT = 82,
            S83_CLOSED = 83,
            S85_PARTICIPATED_NO_POLLS = 85,
            S90_PARTICIPATED = 90
        }
        /// <summary>
        /// Like every filter enum that follows, All is 0, so a filter field left at its default
        /// value means no filtering.
        /// </summary>
        public enum EmailFilterValues
        {
            All = 0,
            Exists = 1,
            Missing = 2
        }
        /// <summary>
        /// NotInvited (3) follows the two booking states as a separate option rather than combining
        /// them.
        /// </summary>
        public enum BookingFilterValues
        {
            All = 0,
            WithoutBooking = 1,
            WithBooking = 2,
            NotInvited = 3
        }

        public enum AttendanceFilterValues
        {
            All = 0,
            Presence = 1,
            Online = 2
        }

        /// <summary>
        /// NotAvailable (3) is distinct from NotFulfilled (2).
        /// </summary>
        public enum PreconditionFilterValues
        {
            All = 0,
            Fulfilled = 1,
            NotFulfilled = 2,
            NotAvailable = 3
        }

        /// <summary>
        /// Four states besides All, numbered 1 to 4.
        /// </summary>
        public enum CreditpointsFilterValues
        {
            All = 0,
            Received = 1,
            Available = 2,
            NotAvailable = 3,
            NotCredited = 4
        }

        /// <summary>
        /// NoneAssigned (3) is separate from NotReceived (2).
        /// </summary>
        public enum CertificateFilterValues
        {
            All = 0,
            Received = 1,
            NotReceived = 2,
            NoneAssigned = 3
        }

        public enum ExpectationFilterValues
        {
            All = 0,
            Available = 1,
            Missing = 2
        }

        /// <summary>
        /// Implicit values are 0 to 3, with None the default.
        /// </summary>
        public enum SyncChangeType
        {
            None,
            Created,
            Edited,
            Deleted
        }
        /// <summary>
        /// These are static readonly fields rather than constants, so assemblies that reference
        /// them read the strings at run time instead of compiling them in.
        /// </summary>
        public static class Columns
        {

            public static readonly string SubjectId = "subject_id";
            public static readonly string TrainingEvents = "trainingEvents";
            public static readonly string IsMicroTraining = "isMicroTraining";
            public static readonly string IsMsTeams = "isMsTeams";
        }

        /// <summary>
        /// Equality for main-focus models with explicit null handling in front of the shared object
        /// view comparer.
        /// </summary>
        private sealed class TrainingMainFocusComparer : IEqualityComparer<TrainingEventMainFocusModel>
        {
            public bool Equals(TrainingEventMainFocusModel x, TrainingEventMainFocusModel y)
            {
                // The same reference, including two nulls, counts as equal before any other check
                // runs.
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // Objects of different runtime types are never equal, even if the view comparer
                // would match them.
                if (x.GetType() != y.GetType()) return false;
                return ObjectComparer.ViewComparer.Equals(x, y);
            }

            /// <summary>
            /// Hashes only the view comparer's result. This keeps it consistent with Equals, whose
            /// extra reference and type checks only narrow equality.
            /// </summary>
            public int GetHashCode(TrainingEventMainFocusModel obj)
            {
                return HashUtilities.CombineHashCodes(ObjectComparer.ViewComparer.GetHashCode(obj));
            }
        }

        /// <summary>
        /// Implicitly numbered from SeatsHost 0 to EventFeedbackFirstReminder 17. Inserting a
        /// member anywhere but the end shifts the values of all members after it.
        /// </summary>
        [Serializable]
        public enum NotificationType
        {
            SeatsHost,
            RemainingSeatsOpen,
            AutoReleaseWarning,
            AutoRelease,
            TestStatusParticipants,
            TestStatusParticipantsForTrainer,
            FeedbackReminder,
            FeedbackCompleted,
            FeedbackCompletedPerMandator,
            FeedbackExecute,
            PreconditionsNotMetFirstReminder,
            PreconditionsNotMetLastReminder,
            PlainParticipantsList,
            AutoInvite,
            TrainingReminder,
            ReservedUserNotification,
            EventFeedbackReminder,
            EventFeedbackFirstReminder
        }

        /// <summary>
        /// Skipped is 0, so an unset action reads as Skipped.
        /// </summary>
        public enum NotificationAction
        {
            Skipped,
            Notified,
            RepeatNotification
        }

        /// <summary>
        /// The following members continue from ViaDate 0, giving DayBefore 1 and NotSpecified 5.
        /// The default value is therefore ViaDate, not NotSpecified.
        /// </summary>
        public enum OvernightOption
        {
            /// <summary>
            /// Übernachtung wird über angegebenen Tag mit "Von-Bis" festgelegt.
            /// </summary>
            ViaDate = 0,
            /// <summary>
            /// Übernachtung am Tag vor dem Event.
            /// </summary>
            DayBefore,
            /// <summary>
            /// Übernachtung am Tag nach dem Event.
            /// </summary>
            FollowingDay,
            /// <summary>
            /// Übernachtung am Vortag und am Folgetag.
            /// </summary>
            DayBeforeAndFollowingDay,
            /// <summary>
            /// Keine Übernachtung.
            /// </summary>
            NoOvernight,
            /// <summary>
            /// Noch nicht spezifiziert.
            /// </summary>
            NotSpecified
        }

        /// <summary>
        /// Implicit values are None 0, Presence 1, Online 2 and NoChange 3. None is the default.
        /// </summary>
        public enum HybridParticipation
        {
            None,
            Presence,
            Online,
            NoChange
        }
    }
}
