/*
 * Holds the settings of one training event as loaded from the database: dates, buffers, booking
 * limits, flags, location, seats and rooms. LoadDataFromDatabase runs the base item load first,
 * then reads one training row into the private fields, and finally rebuilds the seat map and room
 * list from two more queries. Most values are exposed through getter-only properties.
 * DurationMinutes, ExternalLink and ExternalLinkLabel are the only properties with setters here,
 * and each raises the change flag only when the value really differs. The free waitlist seat count
 * is fetched on first read and then kept in its field.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Drawing;
using System.Linq;
using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using static Veldabex.BizObjects.BOObjects;
using static Veldabex.BizObjects.BOTraining;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    public class TrainingEventBasicModel : ItemModel, ICloneable
    {

        #region Fields
        private int _sortOrder;
        private bool _isMicroTraining;
        private bool _isVirtual = false;
        private bool _isMsTeams = false;
        private bool _isHybrid = false;
        private int? _activityID;
        private int? _groupID;
        private int? _bufferBefore;
        private int? _bufferAfter;
        private int? _roomSize;
        private Guid _trainingTitleID;
        private BOTraining.WorkflowType _currentWorkflow;
        private string _location;
        private string _courseUnits;
        private int? _durationMinutes;
        private int _availableEducationTimeFromTitle;
        private int? _maxWaitList;
        private bool _expectationMandatory;
        private bool _showInAppointmentsCalendar;
        /// <summary>
        /// Starts at 0 rather than null, so a model that was never loaded reports 0. A load sets it
        /// to null when the column is null.
        /// </summary>
        private int? _autoReleaseWeeks = 0;
        private bool _showAppointmentInEducationCard;
        private bool _isPublished;
        private bool _isArchived;
        public bool _isCancelled = false;
        private bool _isHiddenFromLearners;
        private bool _isClosed;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private DateTime? _latestBookingDate;
        private DateTime? _latestCancellation;
        private DateTime? _visibleUntil;
        private string _mailAddresses;
        private int? _autoInvitationWeeks;
        private int? _emailReminderHours;
        private bool _inheritCreditPoints = true;
        private string _virtualSessionCode = string.Empty;
        private string _participants = string.Empty;
        private Guid? _trainingLocation_id;
        private Guid? _organizer_id;
        /// <summary>
        /// Color.Empty means no calendar color, both before loading and when the column is null.
        /// </summary>
        private Color _calendarColor = Color.Empty;
        /// <summary>
        /// Seats and rooms are created once and refilled in place by UpdateSeats and the load, so
        /// any reference obtained through Seats or Rooms sees later reloads.
        /// </summary>
        private Dictionary<Guid, int> _seats = new Dictionary<Guid, int>();
        private List<Guid> _rooms = new List<Guid>();
        /// <summary>
        /// A negative value means the count has not been fetched yet; the next read of
        /// TrainingFreeWaitlistSeats runs the query.
        /// </summary>
        private int _trainingFreeWaitlistSeats = -1;

        private string _externalLink = string.Empty;
        private string _externalLinkLabel = string.Empty;

        #endregion

        #region Properties

        public int SortOrder { get { return _sortOrder; } }
        public virtual bool IsMicroTraining { get { return _isMicroTraining; } }
        public bool IsVirtual { get { return _isVirtual; } }
        public bool IsMsTeams { get { return _isMsTeams; } }
        public bool IsHybrid { get { return _isHybrid; } }
        public int? ActivityId { get { return _activityID; } }
        public int? GroupId { get { return _groupID; } }
        public int? BufferBefore { get { return _bufferBefore; } }
        public int? BufferAfter { get { return _bufferAfter; } }
        public int? RoomSize { get { return _roomSize; } }
        public Guid TrainingTitleID { get { return _trainingTitleID; } }
        public BOTraining.WorkflowType CurrentWorkflow { get { return _currentWorkflow; } }
        public string Location { get { return _location; } }
        public string CourseUnits { get { return _courseUnits; } }

        public int? DurationMinutes
        {
            get
            {
                return _durationMinutes;
            }
            set
            {
                int? newValue = value;
                // Compares both the value and HasValue, so null and 0 count as different. Example:
                // old null, new 0 gives defaults 0 == 0 but HasValue false != true, so the change
                // is recorded. Old 5, new 5 neither marks a change nor assigns.
                if (_durationMinutes.GetValueOrDefault() != newValue.GetValueOrDefault() || _durationMinutes.HasValue != newValue.HasValue)
                {
                    ChangeDetected();
                    _durationMinutes = value;
                }
            }
        }

        public int AvailableEducationTimeFromTitle { get { return _availableEducationTimeFromTitle; } }
        public virtual int? MaxWaitList { get { return _maxWaitList; } }
        public bool ExpectationMandatory { get { return _expectationMandatory; } }
        public bool ShowInAppointmentsCalendar { get { return _showInAppointmentsCalendar; } }
        public int? AutoReleaseWeeks { get { return _autoReleaseWeeks; } }
        public bool ShowAppointmentInEducationCard { get { return _showAppointmentInEducationCard; } }
        public bool IsPublished { get { return _isPublished; } }
        public bool IsArchived { get { return _isArchived; } }
        public virtual bool IsCancelled { get { return _isCancelled; } }
        public bool IsHiddenFromLearners { get { return _isHiddenFromLearners; } }
        public virtual bool IsClosed { get { return _isClosed; } }
        public virtual DateTime? StartDate { get { return _startDate; } }
        public DateTime? EndDate { get { return _endDate; } }

        public DateTime? StartDateWithBuffer
        {
            get
            {
                // If either the date or the buffer is missing, the plain start date is returned
                // unchanged.
                if (_startDate == null || _bufferBefore == null)
                {
                    return _startDate;
                }

                // The buffer is subtracted. Example: start 10:00 with bufferBefore 15 gives 09:45.
                return ((DateTime)_startDate).AddMinutes(-(int)_bufferBefore);
            }
        }

        public DateTime? EndDateWithBuffer
        {
            get
            {
                if (_endDate == null || _bufferAfter == null)
                {
                    return _endDate;
                }

                // The buffer is added. Example: end 12:00 with bufferAfter 30 gives 12:30. A
                // missing buffer or date returns the plain end date.
                return ((DateTime)_endDate).AddMinutes((int)_bufferAfter);
            }
        }

        public DateTime? LatestBookingDate { get { return _latestBookingDate; } }
        public DateTime? LatestCancellation { get { return _latestCancellation; } }
        public DateTime? VisibleUntil { get { return _visibleUntil; } }
        public string MailAddresses { get { return _mailAddresses; } }
        public int? AutoInvitationWeeks { get { return _autoInvitationWeeks; } }
        public int? EmailReminderHours { get { return _emailReminderHours; } }
        public bool InheritCreditPoints { get { return _inheritCreditPoints; } }
        public string VirtualSessionCode { get { return _virtualSessionCode; } }
        public string Participants { get { return _participants; } }
        public Guid? TrainingLocationID { get { return _trainingLocation_id; } }
        public virtual Guid? OrganizerId { get { return _organizer_id; } }
        public Color CalendarColor { get { return _calendarColor; } }
        public Dictionary<Guid, int> Seats { get { return _seats; } }
        public List<Guid> Rooms { get { return _rooms; } }
        public virtual int TrainingFreeWaitlistSeats
        {
            get
            {
                // Needs Id to be set, because casting a null Id to Guid throws
                // InvalidOperationException. The result is reused only if the query returned 0 or
                // more; a negative result is fetched again on the next read.
                if (_trainingFreeWaitlistSeats < 0)
                {
                    _trainingFreeWaitlistSeats = BOTraining.GetTrainingFreeWaitlistSeats(null, (Guid)Id);
                }
                return _trainingFreeWaitlistSeats;
            }
        }

        public string ExternalLink
        {
            get
            {
                return _externalLink;
            }
            set
            {
                // Uses ordinary string comparison, so null and empty string differ and switching
                // between them counts as a change.
                if (_externalLink != value)
                {
                    ChangeDetected();
                    _externalLink = value;
                }
            }
        }

        public string ExternalLinkLabel
        {
            get
            {
                return _externalLinkLabel;
            }
            set
            {
                if (_externalLinkLabel != value)
                {
                    ChangeDetected();
                    _externalLinkLabel = value;
                }
            }
        }

        #endregion

        #region Constructors

        public TrainingEventBasicModel() : base()
        {
            // Both constructors mark the item as a training, so the base item logic treats it as
            // one.
            ItemType = ItemType.Training;
        }

        public TrainingEventBasicModel(int version) : base(version)
        {
            ItemType = ItemType.Training;
        }

        #endregion

        #region Methods

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Base item data is loaded first. If Id is null or no training row is found, only that
            // base data changes and the training fields keep their earlier values.
            base.LoadDataFromDatabase(currentUser);
            if (Id != null)
            {
                DataRow _Data = BOTraining.GetTrainingBasic(currentUser.Mandator.Id, (Guid)Id);
                if (_Data != null)
                {
                    // This is null-guarded, so DBNull reads as false; isClosed below works the
                    // same way. Columns read with Convert.ToInt32 or Convert.ToBoolean and no
                    // IsNull check must not be null, since Convert throws InvalidCastException for
                    // DBNull.
                    _isMicroTraining = !_Data.IsNull("isMicroTraining") &&
                                       Convert.ToInt32(_Data["isMicroTraining"]) == 1;
                    // A direct unboxing cast like this, or the (int?) casts below, needs the
                    // stored value to be exactly that type.
                    _trainingTitleID = (Guid)_Data["trainingTitle_id"];
                    _currentWorkflow = (BOTraining.WorkflowType)_Data["workflow"];
                    _maxWaitList = _Data.IsNull("maxWaitList") ? default(int?) : (int?)_Data["maxWaitList"];
                    _startDate = CommonHelper.GetDate(_Data["startDate"]);
                    _endDate = CommonHelper.GetDate(_Data["endDate"]);
                    _location = _Data["location"].ToString();
                    _bufferBefore = CommonHelper.GetInt(_Data["bufferBefore"]);
                    _bufferAfter = CommonHelper.GetInt(_Data["bufferAfter"]);
                    _roomSize = CommonHelper.GetInt(_Data["roomSize"]);
                    _virtualSessionCode = _Data.IsNull("virtualSessionCode")
                                              ? null
                                              : _Data["virtualSessionCode"].ToString();
                    _activityID = _Data.IsNull("activity_id") ? default(int?) : (int?)_Data["activity_id"];
                    _groupID = _Data.IsNull("group_id") ? default(int?) : (int?)_Data["group_id"];
                    _isVirtual = Convert.ToBoolean(_Data["isVirtual"]);
                    _courseUnits = _Data["courseunits"].ToString();
                    _durationMinutes = CommonHelper.GetInt(_Data["durationMinutes"]);
                    // The as operator yields null for DBNull or for a value of another type,
                    // instead of throwing.
                    LearningTypeId = _Data["learningType_id"] as int?;
                    LearningContent = _Data["learningContent"] as String;
                    _autoInvitationWeeks = CommonHelper.GetInt(_Data["autoInvitationWeeks"]);
                    _emailReminderHours = CommonHelper.GetInt(_Data["emailReminderHours"]);
                    _participants = _Data.IsNull("Participants") ? null : _Data["Participants"].ToString();
                    CertificateId = _Data["certificate_id"].GetGuidNullable();
                    _inheritCreditPoints = Convert.ToBoolean(_Data["inheritCreditPoints"]);
                    _availableEducationTimeFromTitle = Convert.ToInt32(_Data["availableEducationTimeFromTitle"]);
                    _latestCancellation = CommonHelper.GetDate(_Data, "latestCancellation");
                    _latestBookingDate = CommonHelper.GetDate(_Data, "LatestBookingDate");
                    _visibleUntil = CommonHelper.GetDate(_Data, "visibleUntil");
                    _mailAddresses = _Data["notificationMailAddresses"].ToString();
                    _autoReleaseWeeks = _Data.IsNull("autoReleaseWeeks") ? default(int?) : (int?)_Data["autoReleaseWeeks"];
                    _expectationMandatory = Convert.ToInt32(_Data["expectationMandatory"]) == 1;
                    _showInAppointmentsCalendar = Convert.ToInt32(_Data["showInAppointments"]) == 1;
                    _showAppointmentInEducationCard = Convert.ToInt32(_Data["isVisibleInEducationCard"]) == 1;
                    _isPublished = Convert.ToInt32(_Data["isPublished"]) == 1;
                    _isArchived = Convert.ToInt32(_Data["isArchived"]) == 1;
                    _isCancelled = Convert.ToInt32(_Data["IsCancelled"]) == 1;
                    _isHiddenFromLearners = Convert.ToInt32(_Data["isHiddenFromLearners"]) == 1;
                    _isClosed = !_Data.IsNull("isClosed") && Convert.ToInt32(_Data["isClosed"]) == 1;
                    _externalLink = _Data.IsNull("externalLink") ? string.Empty : _Data["externalLink"].ToString();
                    _externalLinkLabel = _Data.IsNull("externalLinkLabel") ? string.Empty : _Data["externalLinkLabel"].ToString();
                    _trainingLocation_id = _Data.IsNull("trainingLocation_id") ? default(Guid?) : (Guid?)_Data["trainingLocation_id"];
                    _organizer_id = _Data.IsNull("organizer_id") ? default(Guid?) : (Guid?)_Data["organizer_id"];
                    _createdByMandator = CommonHelper.GetGuid(_Data["mandator_id"]);
                    // The color is stored as a single ARGB integer.
                    _calendarColor = _Data.IsNull("calendarColor") ? Color.Empty : Color.FromArgb((int)_Data["calendarColor"]);
                    _isMsTeams = Convert.ToBoolean(_Data["isMsTeams"]);
                    _isHybrid = Convert.ToBoolean(_Data["isHybrid"]);
                    // Runs after _trainingTitleID is assigned, because UpdateSeats passes
                    // TrainingTitleID to its query. Calling it earlier would query with the
                    // previous or empty title id.
                    UpdateSeats(currentUser);

                    DataTable _TrainingRoomData = BOTrainingLocations.GetRoomsForTraining((Guid)Id);
                    // Clearing first makes a reload replace the room list instead of appending to
                    // it.
                    _rooms.Clear();
                    _rooms.AddRange(_TrainingRoomData.AsEnumerable().Select(room => room.Field<Guid>("room_id")));
                }
            }
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            throw new Exception("Not implemented!");
        }

        public void UpdateSeats(AppUser currentUser)
        {
            // Keeps only rows whose seatCount is present and at least 0. A row with a null or
            // negative seatCount gets no entry in Seats.
            IEnumerable<DataRow> TrainingSeats = BOTraining.GetTrainingSeatsCountOrgUnit(currentUser.MandantId, Id, TrainingTitleID, currentUser, true).AsEnumerable()
                .Where(row => row.Field<int?>("seatCount").HasValue && row.Field<int?>("seatCount").Value >= 0);

            // Cleared so that repeated calls replace the map. Add throws ArgumentException if two
            // kept rows share the same id.
            _seats.Clear();
            foreach (DataRow row in TrainingSeats)
            {
                _seats.Add(row.Field<Guid>("id"), row.Field<int>("seatCount"));
            }
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy: the clone shares the same _seats dictionary
            // and _rooms list, so UpdateSeats or a reload on either object changes both.
            // Value-type and string fields are independent.
            TrainingEventBasicModel _TrainingModel = (TrainingEventBasicModel)this.MemberwiseClone();
            return _TrainingModel;
        }

        #endregion
    }

}
