/*
 * Decides whether two training event models carry the same copyable content, and exposes shared
 * comparers for the event, its agenda days and its agenda entries. Equals first hands the
 * inherited item fields to ItemComparer.ModelCopyComparer, then checks each event field. Lists are
 * compared in order and dictionaries through ValueEquality. Each agenda day goes through the
 * nested day comparer, which in turn compares that day's entries with the entry comparer. The
 * three comparers are single instances held in static fields and reached through static
 * properties, so the day and entry comparers exist before any event comparison needs them.
 */
namespace Veldabex.BizObjects.Comparers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;

	using WELRODOR.Utils;

	using Web.Model.AdminTool.ContentManagement;

	[ComVisible(true)]
	public class TrainingEventModelCopyComparer : IEqualityComparer<TrainingEventModel>
	{
		/// <summary>
		/// Names of the event-level properties checked after the item-level comparison, as plain
		/// strings. The list belongs to each instance, and neither Equals nor GetHashCode reads it.
		/// </summary>
		public readonly List<string> ComparedProperties = new List<string>
		{
			"ActivityId",
			"AutoInvitationWeeks",
			"EmailReminderHours",
			"AutoReleaseWeeks",
			"EducationTimeFromTitle",
			"EducationTime",
			"BufferAfter",
			"BufferBefore",
			"CalendarColor",
			"ContactPersons",
			"CourseUnits",
			"CurrentWorkflow",
			"Deleted",
			"EndDate",
			"GroupId",
			"HasRoomBookings",
			"HintsForParticipants",
			"Hotels",
			"InheritEducationTime",
			"IsHiddenFromLearners",
			"IsMicroTraining",
			"IsMsTeams",
			"IsHybrid",
			"IsVirtual",
			"LatestBookingDate",
			"LatestCancellation",
			"Location",
			"MultiAssignment",
			"MailAddresses",
			"MainFocusId",
			"MaxWaitList",
			"Media",
			"OrganizationalInfo",
			"OrganizerId",
			"Participants",
			"RoomSize",
			"Rooms",
			"ShowAppointmentInEducationCard",
			"ExpectationMandatory",
			"ShowInAppointmentsCalendar",
			"Seats",
			"SortOrder",
			"StartDate",
			"MinParticipants",
			"Trainers",
			"TrainingEventAgendas",
			"TrainingLocationID",
			"VisibleUntil",
			"HasOvernightInformation",
			"IsWaitingListAutomaticallyAdvanced",
			"HasEducationTimePrecondition",
			"DurationMinutes"
		};

		/// <summary>
		/// Static fields initialize in textual order, so this instance is built before the day and
		/// entry comparers. That is harmless because the comparers only reach each other once a
		/// comparison runs.
		/// </summary>
		private static readonly IEqualityComparer<TrainingEventModel> TrainingEventModelCopyComparerInstance = new TrainingEventModelCopyComparer();
		/// <summary>
		/// Used for both comparing and hashing the values of the TrainingEventAgendas dictionary,
		/// so both operations follow one rule.
		/// </summary>
		private static readonly IEqualityComparer<TrainingEventModel.TrainingEventAgendaDay> TrainingEventDayModelCopyComparerInstance = new TrainingEventDayModelCopyEqualityComparer();
		private static readonly IEqualityComparer<TrainingEventModel.TrainingEventAgendaEntry> TrainingEventAgendaViewComparerInstance = new TrainingEventAgendaModelCopyEqualityComparer();

		public bool Equals(TrainingEventModel x, TrainingEventModel y)
		{
			// Same reference, including both being null, is equal. After this, a single null makes
			// the pair unequal.
			if (ReferenceEquals(x, y)) return true;
			if (ReferenceEquals(x, null)) return false;
			if (ReferenceEquals(y, null)) return false;
			// An exact type check: a derived event model never equals a base one.
			if (x.GetType() != y.GetType()) return false;
			// The && chain short-circuits, so a mismatch in the item-level fields skips every
			// event field. Hotels, Rooms and Trainers are order-sensitive: [A, B] and [B, A]
			// differ. TrainingEventAgendas is matched with EqualityComparer<int>.Default for its
			// integer keys, and its day values with the nested day comparer instead of reference
			// equality.
			return ItemComparer.ModelCopyComparer.Equals(x, y)
			       && ValueEquality.AreNullableIntsEqual(x.ActivityId, y.ActivityId)
			       && ValueEquality.AreNullableIntsEqual(x.AutoInvitationWeeks, y.AutoInvitationWeeks)
			       && ValueEquality.AreNullableIntsEqual(x.EmailReminderHours, y.EmailReminderHours)
			       && ValueEquality.AreNullableIntsEqual(x.AutoReleaseWeeks, y.AutoReleaseWeeks)
			       && x.EducationTimeFromTitle == y.EducationTimeFromTitle
			       && x.EducationTime == y.EducationTime
			       && ValueEquality.AreNullableIntsEqual(x.BufferAfter, y.BufferAfter)
			       && ValueEquality.AreNullableIntsEqual(x.BufferBefore, y.BufferBefore)
			       && x.CalendarColor == y.CalendarColor
			       && ValueEquality.AreDictionariesEqual(x.ContactPersons, y.ContactPersons)
			       && ValueEquality.AreStringsEqual(x.CourseUnits, y.CourseUnits)
			       && x.CurrentWorkflow == y.CurrentWorkflow
			       && x.Deleted == y.Deleted
			       && x.EndDate == y.EndDate
			       && ValueEquality.AreNullableIntsEqual(x.GroupId, y.GroupId)
			       && x.HasRoomBookings == y.HasRoomBookings
			       && ValueEquality.AreStringsEqual(x.HintsForParticipants, y.HintsForParticipants)
			       && ValueEquality.AreListsEqual(x.Hotels, y.Hotels, ignoreOrder: false)
			       && x.InheritEducationTime == y.InheritEducationTime
			       && x.IsHiddenFromLearners == y.IsHiddenFromLearners
			       && x.IsMicroTraining == y.IsMicroTraining
			       && x.IsMsTeams == y.IsMsTeams
			       && x.IsHybrid == y.IsHybrid
			       && x.IsVirtual == y.IsVirtual
			       && ValueEquality.AreStringsEqual(x.LatestBookingDate, y.LatestBookingDate)
			       && ValueEquality.AreStringsEqual(x.LatestCancellation, y.LatestCancellation)
			       && ValueEquality.AreStringsEqual(x.Location, y.Location)
			       && x.MultiAssignment == y.MultiAssignment
			       && ValueEquality.AreStringsEqual(x.MailAddresses, y.MailAddresses)
			       && ValueEquality.AreNullableGuidsEqual(x.MainFocusId, y.MainFocusId)
			       && ValueEquality.AreNullableIntsEqual(x.MaxWaitList, y.MaxWaitList)
			       && ValueEquality.AreDictionariesEqual(x.Media, y.Media)
			       && ValueEquality.AreStringsEqual(x.OrganizationalInfo, y.OrganizationalInfo)
			       && ValueEquality.AreNullableGuidsEqual(x.OrganizerId, y.OrganizerId)
			       && ValueEquality.AreStringsEqual(x.Participants, y.Participants)
			       && ValueEquality.AreNullableIntsEqual(x.RoomSize, y.RoomSize)
			       && ValueEquality.AreListsEqual(x.Rooms, y.Rooms, ignoreOrder: false)
			       && x.ShowAppointmentInEducationCard == y.ShowAppointmentInEducationCard
			       && x.ExpectationMandatory == y.ExpectationMandatory
			       && x.ShowInAppointmentsCalendar == y.ShowInAppointmentsCalendar
			       && ValueEquality.AreDictionariesEqual(x.Seats, y.Seats)
			       && x.SortOrder == y.SortOrder
			       && x.StartDate == y.StartDate
			       && x.MinParticipants == y.MinParticipants
			       && ValueEquality.AreListsEqual(x.Trainers, y.Trainers, ignoreOrder: false)
			       && ValueEquality.AreDictionariesEqual(x.TrainingEventAgendas, y.TrainingEventAgendas, EqualityComparer<int>.Default, TrainingEventDayModelCopyComparer)
			       && ValueEquality.AreNullableGuidsEqual(x.TrainingLocationID, y.TrainingLocationID)
			       && ValueEquality.AreStringsEqual(x.VisibleUntil, y.VisibleUntil)
			       && x.HasOvernightInformation == y.HasOvernightInformation
			       && x.IsWaitingListAutomaticallyAdvanced == y.IsWaitingListAutomaticallyAdvanced
			       && x.HasEducationTimePrecondition == y.HasEducationTimePrecondition
			       && x.DurationMinutes == y.DurationMinutes;
		}

		/// <summary>
		/// Combines the item-level hash with a hash of every event field. The agenda dictionary is
		/// hashed with the same key and day comparers that Equals uses, so equal agendas hash
		/// alike. EmailReminderHours and DurationMinutes enter through GetValueOrDefault, so a null
		/// value and the type's default hash the same. Nullable values hashed with GetHashCode give
		/// 0 when empty.
		/// </summary>
		public int GetHashCode(TrainingEventModel obj)
		{
			// The enum casts hash CurrentWorkflow and Status by their underlying numeric values.
			// SortOrder, EducationTime, EducationTimeFromTitle and MinParticipants are passed in
			// directly, without GetHashCode.
			return HashUtilities.CombineHashCodes(
				ItemComparer.ModelCopyComparer.GetHashCode(obj),
				obj.ActivityId.GetHashCode(),
				obj.AutoInvitationWeeks.GetHashCode(),
				obj.EmailReminderHours.GetValueOrDefault(),
				obj.AutoReleaseWeeks.GetHashCode(),
				obj.EducationTimeFromTitle,
				obj.EducationTime, 
				obj.MinParticipants,
				obj.BufferAfter.GetHashCode(),
				obj.BufferBefore.GetHashCode(),
				obj.CalendarColor.GetHashCode(),
				obj.ContactPersons.HashDictionaryValues(),
				HashUtilities.HashString(obj.CourseUnits),
				(int) obj.CurrentWorkflow,
				obj.Deleted.GetHashCode(),
				obj.EndDate.GetHashCode(),
				obj.GroupId.GetHashCode(),
				obj.HasRoomBookings.GetHashCode(),
				HashUtilities.HashString(obj.HintsForParticipants),
				obj.Hotels.HashEnumerableValues(),
				obj.InheritEducationTime.GetHashCode(),
				obj.IsHiddenFromLearners.GetHashCode(),
				obj.IsMicroTraining.GetHashCode(),
				obj.IsMsTeams.GetHashCode(),
				obj.IsHybrid.GetHashCode(),
				obj.IsVirtual.GetHashCode(),
				HashUtilities.HashString(obj.LatestBookingDate),
				HashUtilities.HashString(obj.LatestCancellation),
				HashUtilities.HashString(obj.Location),
				obj.MultiAssignment.GetHashCode(),
				HashUtilities.HashString(obj.MailAddresses),
				obj.MainFocusId.GetHashCode(),
				obj.MaxWaitList.GetHashCode(),
				obj.Media.HashDictionaryValues(),
				HashUtilities.HashString(obj.OrganizationalInfo),
				obj.OrganizerId.GetHashCode(),
				HashUtilities.HashString(obj.Participants),
				obj.RoomSize.GetHashCode(),
				obj.Rooms.HashEnumerableValues(),
				obj.ShowAppointmentInEducationCard.GetHashCode(),
				obj.ExpectationMandatory.GetHashCode(),
				obj.ShowInAppointmentsCalendar.GetHashCode(),
				obj.Seats.HashDictionaryValues(),
				obj.SortOrder,
				obj.StartDate.GetHashCode(),
				(int) obj.Status,
				obj.Trainers.HashEnumerableValues(),
				obj.TrainingEventAgendas.HashDictionaryValues(EqualityComparer<int>.Default.GetHashCode, TrainingEventDayModelCopyComparer.GetHashCode),
				obj.TrainingLocationID.GetHashCode(),
				HashUtilities.HashString(obj.VisibleUntil),
				obj.HasOvernightInformation.GetHashCode(),
				obj.IsWaitingListAutomaticallyAdvanced.GetHashCode(),
				obj.HasEducationTimePrecondition.GetHashCode(),
				obj.DurationMinutes.GetValueOrDefault()
				);
		}

		/// <summary>
		/// Returns the instance created in the static field, so every read yields the same object.
		/// </summary>
		public static IEqualityComparer<TrainingEventModel> ModelCopyComparer => TrainingEventModelCopyComparerInstance;

		/// <summary>
		/// Shared agenda-day comparer. Equals and GetHashCode both pass it for the dictionary
		/// values, keeping the two consistent.
		/// </summary>
		public static IEqualityComparer<TrainingEventModel.TrainingEventAgendaDay> TrainingEventDayModelCopyComparer => TrainingEventDayModelCopyComparerInstance;

		/// <summary>
		/// Exposes the private entry comparer. The day comparer reaches entries through this
		/// property for both equality and hashing.
		/// </summary>
		public static IEqualityComparer<TrainingEventModel.TrainingEventAgendaEntry> TrainingEventAgendaModelCopyComparer => TrainingEventAgendaViewComparerInstance;

		/// <summary>
		/// Public, unlike the entry comparer. Two days match when IsActive, StartTime and their
		/// agenda entries all agree.
		/// </summary>
		public sealed class TrainingEventDayModelCopyEqualityComparer : IEqualityComparer<TrainingEventModel.TrainingEventAgendaDay>
		{
			public bool Equals(TrainingEventModel.TrainingEventAgendaDay x, TrainingEventModel.TrainingEventAgendaDay y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				// Agenda.Values is copied to a list and compared in order with the entry comparer.
				// The same entries enumerated in another order make the days unequal. IsActive is
				// checked first and short-circuits the list copy when it differs.
				return x.IsActive == y.IsActive &&
				       ValueEquality.AreListsEqual(x.Agenda.Values.ToList(), y.Agenda.Values.ToList(),
					       TrainingEventAgendaModelCopyComparer, ignoreOrder: false) && x.StartTime == y.StartTime;
			}

			public int GetHashCode(TrainingEventModel.TrainingEventAgendaDay obj)
			{
				// Hashes the entries in the same enumeration order through the entry comparer's
				// hash, matching the ordered comparison in Equals.
				return HashUtilities.CombineHashCodes(obj.IsActive.GetHashCode(), obj.Agenda.Values.ToList().HashEnumerableValues(TrainingEventAgendaModelCopyComparer.GetHashCode), obj.StartTime.GetHashCode());
			}
		}

		/// <summary>
		/// Compares one agenda entry by its text fields, linked ids, numeric credit fields and
		/// timing.
		/// </summary>
		private sealed class TrainingEventAgendaModelCopyEqualityComparer : IEqualityComparer<TrainingEventModel.TrainingEventAgendaEntry>
		{
			public bool Equals(TrainingEventModel.TrainingEventAgendaEntry x, TrainingEventModel.TrainingEventAgendaEntry y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				// CourseUnits and CreditPoints are boxed and passed to Convert.ToDecimal, which
				// returns 0 for a null object. When either value is null, it therefore compares
				// equal to zero; for example, CreditPoints of null and 0 match here.
				return x.IsScorable == y.IsScorable &&
				       ValueEquality.AreStringsEqual(x.Competence, y.Competence) &&
				       ValueEquality.AreStringsEqual(x.Content, y.Content) &&
				       ValueEquality.AreNullableGuidsEqual(x.ContentId, y.ContentId) &&
				       ValueEquality.AreNullableDecimalsEqual(Convert.ToDecimal((object)x.CourseUnits), Convert.ToDecimal((object)y.CourseUnits)) &&
				       ValueEquality.AreNullableDecimalsEqual(Convert.ToDecimal((object)x.CreditPoints), Convert.ToDecimal((object)y.CreditPoints)) &&
				       x.Duration == y.Duration &&
				       ValueEquality.AreStringsEqual(x.Target, y.Target) &&
				       ValueEquality.AreStringsEqual(x.Media, y.Media) &&
				       x.OrderId == y.OrderId &&
				       x.StartTime == y.StartTime &&
				       ValueEquality.AreStringsEqual(x.Topic, y.Topic) &&
				       ValueEquality.AreNullableGuidsEqual(x.TopicId, y.TopicId) &&
				       ValueEquality.AreStringsEqual(x.Method, y.Method);
			}

			/// <summary>
			/// The runtime type is mixed into the hash, matching the exact type check in Equals.
			/// Duration and OrderId enter directly, without GetHashCode.
			/// </summary>
			public int GetHashCode(TrainingEventModel.TrainingEventAgendaEntry obj)
			{
				return HashUtilities.CombineHashCodes(
					obj.GetType(),
					obj.IsScorable.GetHashCode(),
					HashUtilities.HashString(obj.Competence),
					HashUtilities.HashString(obj.Content),
					obj.ContentId.GetHashCode(),
					obj.CourseUnits.GetHashCode(),
					obj.CreditPoints.GetHashCode(),
					obj.Duration,
					HashUtilities.HashString(obj.Target),
					HashUtilities.HashString(obj.Media),
					obj.OrderId,
					obj.StartTime.GetHashCode(),
					HashUtilities.HashString(obj.Topic),
					obj.TopicId.GetHashCode(),
					HashUtilities.HashString(obj.Method)
				);
			}
		}
	}
}
