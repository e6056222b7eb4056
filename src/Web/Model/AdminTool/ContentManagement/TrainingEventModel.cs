/*
 * Holds the editable state of one scheduled training event for the admin content tools, and tracks
 * whether that state differs from what was loaded. Most setters call ChangeDetected only when the
 * new value differs from the stored one. HasChanged compares seats, hotels, rooms, trainers and
 * agenda days against snapshots held in _original* fields. StartDate, EndDate and EducationTime
 * are derived from the agenda days in _agenda/TrainingEventAgendas whenever those days have
 * entries. Cancel and Close set status flags, persist the model through SaveDataToDatabase and
 * then update the status through BOTraining.ChangeTrainingStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.MsTeams;
using Veldabex.Core.Enums;
using WELRODOR.Utils;
using System.Threading.Tasks;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable, ComVisible(true)]
	public partial class TrainingEventModel : ItemModel, ICloneable, IRelatedAuthorization, IAuthorized
	{
		/// <summary>
		/// Filled lazily by ProtocolType. It stays null when no title is set or no protocol is
		/// assigned, so the lookup runs again on every read in those cases.
		/// </summary>
		private ProtocolTypeModel _protocol = null;

		public ProtocolTypeModel ProtocolType
		{
			get
			{
				if (_protocol == null && this._trainingTitleID != Guid.Empty)
				{
					var row = BOProtocolTypes.GetAssignedProtocolType(this._trainingTitleID);
					if (row != null)
					{
						// A missing or unconvertible "id" column yields Guid.Empty, which counts
						// as no protocol assigned.
						var protocolId = CommonHelper.GetGuid(row["id"], Guid.Empty);
						if (protocolId != Guid.Empty)
						{
							_protocol = BOProtocolTypes.MapDataRowToObject(BOProtocolTypes.Get(protocolId, null, false), null);
						}
					}
				}
				return _protocol;
			}
		}

		#region Properties
		private int _sortOrder;
		public int SortOrder
		{
			get { return _sortOrder; }
			set
			{
				// Setters here follow one pattern: compare with the stored value and flag a change
				// only on a real difference, so assigning the same value leaves HasChanged
				// untouched.
				if (_sortOrder != value)
				{
					this.ChangeDetected();
					_sortOrder = value;
				}
			}
		}

		private bool _isMicroTraining;
		public bool IsMicroTraining
		{
			get { return _isMicroTraining; }
			set
			{
				if (_isMicroTraining != value)
				{
					this.ChangeDetected();
					_isMicroTraining = value;
				}
			}
		}

		private bool _isMsTeams;
		public bool IsMsTeams
		{
			get { return _isMsTeams; }
			set
			{
				if (_isMsTeams != value)
				{
					this.ChangeDetected();
					_isMsTeams = value;
				}
			}
		}

		private bool _isHybrid;
		public bool IsHybrid
		{
			get { return _isHybrid; }
			set
			{
				if (_isHybrid != value)
				{
					_isHybrid = value;
					this.ChangeDetected();
				}
			}
		}

        private bool _isVirtual;
		public bool IsVirtual
		{
			get
			{
				return _isVirtual;
			}
			set
			{
				if (_isVirtual != value)
				{
					this.ChangeDetected();
					_isVirtual = value;
				}
			}
		}

        private bool _isWaitingListAutomaticallyAdvanced;
        public bool IsWaitingListAutomaticallyAdvanced
        {
            get
            {
	            return _isWaitingListAutomaticallyAdvanced;
            }

            set
            {
	            // Stores whatever TrackChange returns for the new and previous values, instead of
	            // the inline compare-and-flag used by the other setters.
	            _isWaitingListAutomaticallyAdvanced = this.TrackChange(value, _isWaitingListAutomaticallyAdvanced);
            }
        }

        private int? _activityID;
		public int? ActivityId
		{
			get { return _activityID; }
			// ActivityId and GroupId are assigned without ChangeDetected, so edits to them alone
			// do not make base.HasChanged report a change.
			set { _activityID = value; }
		}

		private int? _groupID;
		public int? GroupId
		{
			get { return _groupID; }
			set { _groupID = value; }
		}

		private int? _bufferBefore;
		public int? BufferBefore
		{
			get { return _bufferBefore; }
			set
			{
				if (_bufferBefore != value)
				{
					this.ChangeDetected();
					_bufferBefore = value;
				}
			}
		}

		private int? _bufferAfter;
		public int? BufferAfter
		{
			get { return _bufferAfter; }
			set
			{
				if (_bufferAfter != value)
				{
					this.ChangeDetected();
					_bufferAfter = value;
				}
			}
		}

		private int? _roomSize;
		public int? RoomSize
		{
			get { return _roomSize; }
			set
			{
				if (_roomSize != value)
				{
					this.ChangeDetected();
					_roomSize = value;
				}
			}
		}

		private bool _onlyQualifiedTrainersAllowed;
		public bool OnlyQualifiedTrainers
		{
			// Read-only here; no setter changes this value.
			get { return _onlyQualifiedTrainersAllowed; }
		}

		private Guid _trainingTitleID;
		public Guid TrainingTitleID
		{
			get { return this._trainingTitleID; }
			set
			{
				if (this._trainingTitleID != value)
				{
					this.ChangeDetected();
					this._trainingTitleID = value;
				}
			}
		}

		private BOTraining.WorkflowType _currentWorkflow;
		public BOTraining.WorkflowType CurrentWorkflow
		{
			get
			{
				return this._currentWorkflow;
			}
			set
			{
				if (this._currentWorkflow != value)
				{
					this.ChangeDetected();
					this._currentWorkflow = value;
				}
			}
		}

		private string _location;
		public string Location
		{
			get { return _location; }
			set {
				if (_location != value)
				{
					this.ChangeDetected();
					_location = value;
				}
			}
		}

		private bool _locationChanged;
		public bool LocationChanged
		{
			get { return _locationChanged; }
			set {
				_locationChanged = value;
			}
		}

		private string _courseUnits;
		public string CourseUnits
		{
			get { return _courseUnits; }
			set
			{
				if (_courseUnits != value)
				{
					this.ChangeDetected();
					_courseUnits = value;
				}
			}
		}

		private int? _durationMinutes;
		public int? DurationMinutes
		{
			get { return _durationMinutes; }
			set
			{
				if (_durationMinutes != value)
				{
					this.ChangeDetected();
					_durationMinutes = value;
				}
			}
		}

		private int? _minParticipants;
		public int? MinParticipants
		{
			get { return _minParticipants; }
			set
			{
				if (_minParticipants != value)
				{
					this.ChangeDetected();
					_minParticipants = value;
				}
			}
		}

		private int _educationTime;
		public override int EducationTime
		{
			get
			{
				// When any agenda activity is scorable, the stored value is ignored and the sum of
				// scorable durations across all days is returned. For example, day one has
				// scorable 90 and non-scorable 60, and day two has scorable 30: the result is 120.
				if (this.TrainingEventAgendas.Count > 0 && HasAgendaWithScores)
				{
					return Convert.ToInt32(
						this.TrainingEventAgendas.Values.Sum(day =>
							day.Agenda.Sum(activity => activity.Value.IsScorable ? activity.Value.Duration : 0)
						)
					);
				}

				return _educationTime;
			}
			set
			{
				if (_educationTime != value)
				{
					// In the agenda case the incoming value is discarded and the computed sum is
					// cached without ChangeDetected. This branch is reached only when the value
					// differs from the stored one.
					if (this.TrainingEventAgendas.Count > 0 && HasAgendaWithScores)
					{
						_educationTime = Convert.ToInt32(
							this.TrainingEventAgendas.Values.Sum(day =>
								day.Agenda.Sum(activity => activity.Value.IsScorable ? activity.Value.Duration : 0)
							)
						);
					}
					else
					{
						this.ChangeDetected();
						_educationTime = value;
					}
				}
			}
		}

		private int _educationTimeFromTitle;
		public int EducationTimeFromTitle
		{
			get { return _educationTimeFromTitle; }
			set
			{
				if (_educationTimeFromTitle != value)
				{
					this.ChangeDetected();
					_educationTimeFromTitle = value;
				}
			}
		}

		[NotViewEquatable]
		public bool MSTeamsValidForManipulation => (IsMsTeams || IsHybrid) && IsPublished && !string.IsNullOrEmpty(ExternalLink);

		[NotViewEquatable]
		public bool HasAgendaWithScores
		{
			// True if any activity on any day is scorable; an empty agenda gives false.
			get { return this.TrainingEventAgendas.Values.Any(day => day.Agenda.Any(activity => activity.Value.IsScorable)); }
		}

		[NotViewEquatable]
		public bool HasAgendaEntries
		{
			get { return this.TrainingEventAgendas.Values.Any(day => day.Agenda.Count > 0); }
		}

		[NotViewEquatable]
		public bool HasAgendaEntriesOnFirstDay
		{
			get
			{
				// The first day is the one with the lowest OrderId, not the first dictionary
				// entry; with no days the result is false.
				if (this._agenda.Count > 0)
				{
					return this._agenda.Values.OrderBy(day => day.OrderId).First().Agenda.Count > 0;
				}

				return false;
			}
		}

		private int? _maxWaitList;
		public int? MaxWaitList
		{
			get { return _maxWaitList; }
			set
			{
				if (_maxWaitList != value)
				{
					this.ChangeDetected();
					_maxWaitList = value;
				}
			}
		}

		// default value is false = not mandatory
		private bool _expectationMandatory;
		public bool ExpectationMandatory
		{
			get
			{
				return _expectationMandatory;
			}
			set
			{
				if (_expectationMandatory != value)
				{
					this.ChangeDetected();
					_expectationMandatory = value;
				}
			}
		}

		private bool _showInAppointmentsCalendar;
		public bool ShowInAppointmentsCalendar
		{
			get { return _showInAppointmentsCalendar; }
			set
			{
				if (_showInAppointmentsCalendar != value)
				{
					this.ChangeDetected();
					_showInAppointmentsCalendar = value;
				}
			}
		}

		public int? AutoReleaseWeeks
		{
			get { return _autoReleaseWeeks; }
			set
			{
				if (_autoReleaseWeeks != value)
				{
					this.ChangeDetected();
					_autoReleaseWeeks = value;
				}
			}
		}

		private bool _showAppointmentInEducationCard;
		public bool ShowAppointmentInEducationCard
		{
			get { return _showAppointmentInEducationCard; }
			set
			{
				if (_showAppointmentInEducationCard != value)
				{
					this.ChangeDetected();
					_showAppointmentInEducationCard = value;
				}
			}
		}

		private bool _isPublished;
		public bool IsPublished
		{
			get { return _isPublished; }
			set
			{
				if (_isPublished != value)
				{
					this.ChangeDetected();
					_isPublished = value;
				}
			}
		}

		private bool _isArchived;
		public bool IsArchived
		{
			get { return _isArchived; }
			set
			{
				if (_isArchived != value)
				{
					this.ChangeDetected();
					_isArchived = value;
				}
			}
		}

		public bool _isCancelled;
		public bool IsCancelled
		{
			get { return _isCancelled; }
		}

        public void Cancel(AppUser currentUser)
		{
			// A second call does nothing, because cancelling also sets _isCancelled.
			if (_isCancelled)
			{
				return;
			}

			// Only events flagged IsMsTeams take this branch; hybrid events are not tested here,
			// unlike in MSTeamsValidForManipulation.
			if (IsMsTeams && IsPublished && !string.IsNullOrEmpty(ExternalLink))
			{
				try
				{
					// Blocks on the async deletion through Task.Run(...).Result, so the caller
					// waits for the remote call. Any failure, arriving wrapped in an
					// AggregateException, is logged and cancellation continues.
					_ = Task.Run(async () =>
							  await OnlineMeetingManager.DeleteOnlineMeeting(
									currentUser.VeldabexSettings.Features.MSTeams,
									ExternalLink)).Result;
				}
				catch (Exception ex)
				{
					log.Error("Failed to delete onlineMeeting", ex);
				}

				// Cleared even when the deletion failed, and set before SaveDataToDatabase so the
				// save sees the empty link. The setter flags a change.
				ExternalLink = null;
			}

            // Cancelling also closes the event, so a later Close call returns immediately.
            _isCancelled = _isClosed = true;
            SaveDataToDatabase(currentUser);
            // Id.Value throws if the event has no Id yet, so this must only be called on a saved
            // event. This call passes true as the third argument, where Close passes null.
            BOTraining.ChangeTrainingStatus(
                this.Id.Value,
                currentUser.UserId,
                true,
                true
            );
		}

		private bool _isHiddenFromLearners;
		public bool IsHiddenFromLearners
		{
			get { return _isHiddenFromLearners; }
			set
			{
				if (_isHiddenFromLearners != value)
				{
					this.ChangeDetected();
					_isHiddenFromLearners = value;
				}
			}
		}

		private bool _isClosed;
		public bool IsClosed
		{
			get { return _isClosed; }
		}

		public void Close(AppUser currentUser)
		{
			// Only the first call saves and changes the status; the model's own state is saved
			// before the status call.
			if (!_isClosed)
			{
				_isClosed = true;
				SaveDataToDatabase(currentUser);

                BOTraining.ChangeTrainingStatus(
                    this.Id.Value,
                    currentUser.UserId,
                    null,
                    true
                );
			}
		}

		private DateTime? _startDate;
		public DateTime? StartDate
		{
			get
			{
				// The start date is overwritten, the agenda was modified
				if (this.HasAgendaEntriesOnFirstDay && _startDate.HasValue)
				{
					TrainingEventAgendaDay timePart = _agenda.OrderBy(day => day.Value.OrderId).First().Value;
					if (timePart.StartTime.HasValue)
					{
						TimeSpan timeSpan = timePart.StartTime.Value;
						var newStartDate = new DateTime(
							_startDate.Value.Year, _startDate.Value.Month, _startDate.Value.Day,
							timeSpan.Hours, timeSpan.Minutes, 0
						);

						_startDate = newStartDate;
					}
				}

				return _startDate;
			}
			set
			{
				if (_startDate != value)
				{
					this.ChangeDetected();
					_startDate = value;
				}
			}
		}

		private DateTime? _endDate;
		public DateTime? EndDate
		{
			get
			{
				// The end date is overwritten, the agenda was modified
				if (_agenda.Count > 0 && _endDate.HasValue)
				{
					TrainingEventAgendaDay timePart = _agenda.OrderBy(day => day.Value.OrderId).Last().Value;
					if (timePart.Agenda.Count > 0)
					{
						TrainingEventAgendaEntry activity = timePart.Agenda.OrderBy(entry => entry.Value.StartTime).Last().Value;
						TimeSpan timeSpan = activity.EndTime;
						var newEndDate = new DateTime(
							_endDate.Value.Year, _endDate.Value.Month, _endDate.Value.Day,
							timeSpan.Hours, timeSpan.Minutes, 0
						);

						_endDate = newEndDate;
					}
				}

				return _endDate;
			}
			set
			{
				if (_endDate != value)
				{
					this.ChangeDetected();
					_endDate = value;
				}
			}
		}

		public DateTime? StartDateWithBuffer
		{
			// Reads _startDate directly, so it reflects the agenda time only after StartDate has
			// been read and written back. Example: start 09:00 with BufferBefore 15 gives 08:45,
			// and with no buffer the start itself is returned.
			get { return _startDate.HasValue && _bufferBefore.HasValue ? _startDate.Value.AddMinutes(-_bufferBefore.Value) : _startDate; }
		}

		public DateTime? EndDateWithBuffer
		{
			// Same as StartDateWithBuffer but forward: end 17:00 with BufferAfter 30 gives 17:30.
			// It also reads _endDate directly.
			get { return _endDate.HasValue && _bufferAfter.HasValue ? _endDate.Value.AddMinutes(_bufferAfter.Value) : _endDate; }
		}

		private string _latestBookingDate;
		public string LatestBookingDate
		{
			get { return _latestBookingDate; }
			set
			{
				if (_latestBookingDate != value)
				{
					this.ChangeDetected();
					_latestBookingDate = value;
				}
			}
		}

		private string _latestCancellation;
		public string LatestCancellation
		{
			get { return _latestCancellation; }
			set
			{
				if (_latestCancellation != value)
				{
					this.ChangeDetected();
					_latestCancellation = value;
				}
			}
		}

		private string _visibleUntil;
		public string VisibleUntil
		{
			get { return _visibleUntil; }
			set
			{
				if (_visibleUntil != value)
				{
					this.ChangeDetected();
					_visibleUntil = value;
				}
			}
		}

		private string _mailAddresses;
		public string MailAddresses
		{
			get { return _mailAddresses; }
			set
			{
				if (_mailAddresses != value)
				{
					this.ChangeDetected();
					_mailAddresses = value;
				}
			}
		}

		private Guid? _trainingLocation_id;
		private bool _deleted;

		public List<Guid> Trainers
		{
			get { return this._trainers; }
			set
			{
				if (this._trainers != value)
				{
					this.ChangeDetected();
					this._trainers = value;
				}
			}
		}

		public Dictionary<Guid, string> TrainersVirtualSessionCodes
		{
			get { return _trainersVirtualSessionCodes; }
			set
			{
				if (this._trainersVirtualSessionCodes != value)
				{
					this.ChangeDetected();
					this._trainersVirtualSessionCodes = value;
				}
			}
		}

		public string TrainersNames { get { return _trainersNames; } }

		public string HintsForParticipants
		{
			get { return _hintsForParticipants; }
			set
			{
				if (_hintsForParticipants != value)
				{
					this.ChangeDetected();
					_hintsForParticipants = value;
				}
			}
		}

		public string OrganizationalInfo
		{
			get { return _organizationalInfo; }
			set
			{
				if (_organizationalInfo != value)
				{
					this.ChangeDetected();
					_organizationalInfo = value;
				}
			}
		}

		public string Participants
		{
			get { return _participants; }
			set
			{
				if (_participants != value)
				{
					this.ChangeDetected();
					_participants = value;
				}
			}
		}

		public string ExternalLink
		{
			get { return _externalLink; }
			set
			{
				if (_externalLink != value)
				{
					this.ChangeDetected();
					_externalLink = value;
				}
			}
		}

		public string ExternalLinkLabel
		{
			get { return _externalLinkLabel; }
			set
			{
				if (_externalLinkLabel != value)
				{
					this.ChangeDetected();
					_externalLinkLabel = value;
				}
			}
		}

		public List<Guid> Hotels
		{
			get { return this._hotels; }
			set
			{
				if (this._hotels != value)
				{
					this.ChangeDetected();
					this._hotels = value;
				}
			}
		}

		public List<Guid> Rooms
		{
			get { return this._rooms; }
			set
			{
				if (this._rooms != value)
				{
					this.ChangeDetected();
					this._rooms = value;
				}
			}
		}

		private bool _hasRoomBookings;

		public Dictionary<Guid, int> Media
		{
			get { return this._media; }
		}

		private Guid? _mainFocus_id;

		private Guid? _organizer_id;

		private int _bookedUserCount;
		private int _bookedAllMandatorsUserCount;

		public Dictionary<Guid, int> Seats
		{
			get { return _seats; }
		}

		bool _multiAssignment;

		private int? _autoInvitationWeeks;
		public int? AutoInvitationWeeks
		{
			get { return _autoInvitationWeeks; }
			set
			{
				if (_autoInvitationWeeks != value)
				{
					this.ChangeDetected();
					_autoInvitationWeeks = value;
				}
			}
		}

		private int? _emailReminderHours;
		public int? EmailReminderHours
		{
			get { return _emailReminderHours; }
			set
			{
				if (_emailReminderHours != value)
				{
					this.ChangeDetected();
					_emailReminderHours = value;
				}
			}
		}

		#endregion

		#region Media handling

		public void AddEditMedia(System.Guid media_id, int quantity)
		{
			// An existing entry with the same quantity returns early without flagging. A new media
			// id or a different quantity flags a change, and the ContainsKey check prevents a
			// duplicate-key exception from Add.
			if (_media.ContainsKey(media_id))
			{
				if (_media[media_id] == quantity)
					return;

				_media[media_id] = quantity;
			}
			else
			{
				_media.Add(media_id, quantity);
			}

			this.ChangeDetected();
		}

		public void RemoveMedia(System.Guid media_id)
		{
			// Remove returns false for an unknown id, so nothing is flagged in that case.
			if (_media.Remove(media_id))
			{
				this.ChangeDetected();
			}
		}

		public void RemoveAllMedia()
		{
			// Replaces the dictionary rather than clearing it, so a reference obtained earlier
			// from Media still holds the old entries. A change is flagged even if there was no
			// media.
			_media = new Dictionary<Guid, int>();
			this.ChangeDetected();
		}

		#endregion


		private bool _hasOvernightInformation;

		public bool InheritEducationTime
		{
			get
			{
				// The activities have a score, so the education time is not inherited from the parent.
				if (this.TrainingEventAgendas.Count > 0)
				{
					// Any scorable activity forces false, because the time then comes from the
					// agenda, as in EducationTime.
					if (this.TrainingEventAgendas.Values.Any(day => day.Agenda.Any(activity => activity.Value.IsScorable)))
					{
						return false;
					}
				}

				return _inheritEducationTime;
			}
			set
			{
				if (this.TrainingEventAgendas.Count > 0)
				{
					// While scorable activities exist, the field is forced to false without
					// ChangeDetected and the incoming value is ignored.
					if (this.TrainingEventAgendas.Values.Any(day => day.Agenda.Any(activity => activity.Value.IsScorable)))
					{
						this._inheritEducationTime = false;
						return;
					}
				}

				if (_inheritEducationTime != value)
				{
					this.ChangeDetected();
					_inheritEducationTime = value;
				}
			}
		}

		public string VirtualSessionCode
		{
			get { return _vistualSessionCode; }
			set
			{
				if (_vistualSessionCode != value)
				{
					this.ChangeDetected();
					_vistualSessionCode = value;
				}
			}
		}

		private System.Nullable<Right> _relatedGlobalRight;
		private Dictionary<Guid, Right> _relatedOrganisationUnitsRights;

		#region OriginalData check
		private bool _agendaDataLoaded;

		public void ChangeDetected()
		{
			// Exposes the base change flag as a public method so callers outside the class
			// hierarchy can mark the model as changed.
			base.ChangeDetected();
		}

		public override bool HasChanged
		{
			get
			{
				// The collection checks run only when base reports no change; any base change
				// returns true at once.
				if (!base.HasChanged)
				{
					// Each original key/value pair must exist in _seats, and the counts must
					// match, so both dictionaries hold the same pairs. For example, original {A:5}
					// against current {A:6} fails the pair check and reports a change.
					bool seatsEqual = _originalSeats.All(
						(pair) =>
							_seats.Contains(pair)
					);

					if (seatsEqual && _originalSeats.Count == _seats.Count)
					{
						// SequenceEqual is order-sensitive, so reordering hotels, rooms or
						// trainers counts as a change. Media is not compared here.
						if (
							_originalHotels.SequenceEqual(Hotels) &&
							_originalRooms.SequenceEqual(Rooms) &&
							_originalTrainers.SequenceEqual(Trainers)
						)
						{
							// Agenda checkup
							return this.TrainingEventAgendas.Any((entry) => entry.Value.HasChanged);
						}
					}

					return true;
				}

				return true;
			}
		}

		#endregion
	}
}
