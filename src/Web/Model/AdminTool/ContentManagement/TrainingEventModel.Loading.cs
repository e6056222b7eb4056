/*
 * Loads a training event's stored data into the admin editing model and exposes its editable
 * properties. LoadDataFromDatabase runs the base load first. If the item has an Id, it reads the
 * training row, choosing the versioned or current row, along with its title row, and copies the
 * columns into properties and backing fields. It then fills the trainer, hotel, room, media,
 * contact-person and agenda collections. Trainers, hotels, rooms and media each get a separate
 * "original" copy made right after loading, next to the working collection. Most setters call
 * ChangeDetected only when the new value differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Web.UI;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using WELRODOR.Utils;
using static System.Net.Mime.MediaTypeNames;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    public partial class TrainingEventModel : ItemModel, ICloneable, Veldabex.BizObjects.Authorization.IRelatedAuthorization, Veldabex.BizObjects.Authorization.IAuthorized
    {

        #region private fields

        /// <summary>
        /// Starts at 08:00 and is replaced by the mandator's own default start time at the start of
        /// every database load.
        /// </summary>
        private TimeSpan _trainingAgendaDayDefaultStartTime = new TimeSpan(8, 00, 00);
        private int? _autoReleaseWeeks = 0;
        private List<Guid> _trainers = new List<Guid>();
        private List<Guid> _originalTrainers = new List<Guid>();
        /// <summary>
        /// Keyed by trainer id; only trainers whose row has a non-null virtualSessionCode get an
        /// entry.
        /// </summary>
        private Dictionary<Guid, string> _trainersVirtualSessionCodes = new Dictionary<Guid, string>();
        /// <summary>
        /// Comma-separated display list of trainer names, built up while trainers are loaded.
        /// </summary>
        private string _trainersNames = string.Empty;
        private string _hintsForParticipants = string.Empty;
        private string _organizationalInfo = string.Empty;
        private string _participants = string.Empty;
        private string _externalLink = string.Empty;
        private string _externalLinkLabel = string.Empty;
        private List<Guid> _hotels = new List<Guid>();
        private List<Guid> _originalHotels = new List<Guid>();
        private List<Guid> _rooms = new List<Guid>();
        private List<Guid> _originalRooms = new List<Guid>();
        private Dictionary<Guid, int> _media = new Dictionary<Guid, int>();
        private Dictionary<Guid, int> _originalMedia = new Dictionary<Guid, int>();
        private Dictionary<Guid, int> _originalSeats = new Dictionary<Guid, int>();
        private Dictionary<Guid, int> _seats = new Dictionary<Guid, int>();
        private bool _inheritEducationTime = true;
        private string _vistualSessionCode = string.Empty;
        /// <summary>
        /// Color.Empty means no calendar color was stored for the event.
        /// </summary>
        private Color _calendarColor = Color.Empty;
        private Dictionary<int, string> _contactPersons = new Dictionary<int, string>();
        private Dictionary<int, string> _originalContactPersons = new Dictionary<int, string>();
        private BOTraining.BookingStatus _trainingStatusCode = BOTraining.BookingStatus.S10_NO_BOOKINGS;

        /// <summary>
        /// Agenda days keyed by an int; the Id setter pushes the training id into each of these
        /// days.
        /// </summary>
        private Dictionary<int, TrainingEventAgendaDay> _agenda = new Dictionary<int, TrainingEventAgendaDay>();

        #endregion

        #region properties

        /// <summary>
        /// if a trainingLocation is selected, you can also specifiy concrete rooms
        /// </summary>
        public Guid? TrainingLocationID
        {
            get
            {
                return this._trainingLocation_id;
            }
            set
            {
                // Checks for a difference before assigning, so setting the same location twice
                // raises ChangeDetected only once.
                if (this._trainingLocation_id != value)
                {
                    this.ChangeDetected();
                    this._trainingLocation_id = value;
                }
            }
        }

        /// <summary>
        /// title of selected location of this training event
        /// </summary>
        public string TrainingLocationTitle
        {
            get
            {
                // Looks the location up on every read rather than caching it; an unset id or a
                // location that is not found both give an empty string.
                if (TrainingLocationID.HasValue)
                {
                    var location = BOTrainingLocations.GetTrainingLocation(TrainingLocationID.Value);
                    if (location != null)
                    {
                        return location["title"].ToString();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// An optional main focus that can be assigned to individual items (training events and offers).
        /// </summary>
        public Guid? MainFocusId
        {
            get
            {
                return this._mainFocus_id;
            }
            set
            {
                if (this._mainFocus_id != value)
                {
                    this.ChangeDetected();
                    this._mainFocus_id = value;
                }
            }
        }

        /// <summary>
        /// are rooms reserved in training logical module?
        /// </summary>
        public bool HasRoomBookings
        {
            get
            {
                return this._hasRoomBookings;
            }
            // Unlike the id setters, this setter does not call ChangeDetected, so toggling it
            // alone does not flag the model as changed.
            set
            {
                this._hasRoomBookings = value;
            }
        }

        public Guid? OrganizerId
        {
            get
            {
                return this._organizer_id;
            }
            set
            {
                if (this._organizer_id != value)
                {
                    this.ChangeDetected();
                    this._organizer_id = value;
                }
            }
        }
        /// <summary>
        /// map to bob column calendarColor
        /// </summary>
        public Color CalendarColor => this._calendarColor;

        public bool Deleted
        {
            get
            {
                return _deleted;
            }
            set
            {
                _deleted = value;
            }
        }

        public int BookedUserCount
        {
            get
            {
                return _bookedUserCount;
            }
        }

        public int BookedAllMandatorsUserCount
        {
            get
            {
                return this._bookedAllMandatorsUserCount;
            }
        }
        public bool MultiAssignment
        {
            get
            {
                return _multiAssignment;
            }
        }
        public Dictionary<int, string> ContactPersons
        {
            get
            {
                return this._contactPersons;
            }
            set
            {
                // Compares by reference, so editing the existing dictionary in place and assigning
                // it back does not raise ChangeDetected; only a different instance does.
                if (!ReferenceEquals(this._contactPersons, value))
                {
                    this.ChangeDetected();
                    this._contactPersons = value;
                }
            }
        }

        public Veldabex.BizObjects.BOTraining.BookingStatus Status
        {
            get
            {
                return this._trainingStatusCode;
            }
        }

        public bool HasOvernightInformation
        {
            get
            {
                return _hasOvernightInformation;
            }
            // Assigns directly without calling ChangeDetected.
            set
            {
                _hasOvernightInformation = value;
            }
        }

        #endregion

        #region ctor
        public TrainingEventModel() : base()
        {
            // Every training event model is typed as Training and marked as not expirable,
            // whichever constructor is used.
            ItemType = ItemType.Training;
            ItemTypeIsExpirable = false;
        }

        /// <summary>
        /// Initializes a new instance of this training event model with the mandator id specified.
        /// </summary>
        /// <param name="version">version id of mandator</param>
        public TrainingEventModel(int version)
            : base(version)
        { 
            ItemType = ItemType.Training;
            ItemTypeIsExpirable = false;
        }
        #endregion

        #region public methods 

        public override Guid? Id
        {
            get
            {
                return base.Id;
            }

            set
            {
                // The base id is set first, so agenda days copied below receive the same value the
                // item now holds.
                base.Id = value;

                // A null id leaves the agenda days untouched; otherwise each day's TrainingId is
                // overwritten so the days stay tied to this event.
                if(value != null && 
                    this.TrainingEventAgendas != null &&
                    this.TrainingEventAgendas.Count > 0)
                {
                    foreach(var tea in this.TrainingEventAgendas.Values)
                    {
                        tea.TrainingId = value.Value;
                    }
                }
            }
        }

        #region IAuthorized Member
        /// <summary>
        /// Load data from database
        /// </summary>
        /// <param name="currentUser">Current user</param>
        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Read before the Id check, so even a new item without an Id picks up the mandator's
            // default agenda start time.
            _trainingAgendaDayDefaultStartTime = currentUser.Mandator.TrainingAgendaDayDefaultStartTime;

            base.LoadDataFromDatabase(currentUser);
            // Without an Id there is no row to read, and the model keeps its field defaults.
            if (!Id.HasValue)
                return;

            DataRow dr;
            // With a Version set, that specific version row is selected; otherwise the current row
            // for the mandator and Id is used.
            if (Version.HasValue)
                dr = BOTraining.Select(currentUser.Mandator.Id, Id.Value, Version.Value);
            else
                dr = BOTraining.Select(currentUser.Mandator.Id, Id.Value);
            if (dr != null)
            {
                // A null isMicroTraining column counts as false; only the value 1 makes it true.
                IsMicroTraining = !dr.IsNull("isMicroTraining") && Convert.ToInt32(dr["isMicroTraining"]) == 1;
                TrainingTitleID = (Guid)dr["trainingTitle_id"];

                // The item takes over the authorization of its related item only when the user has
                // no related global right and the current row is being loaded, not a version.
                if (this.GetRelatedGlobalRight(currentUser) == Veldabex.Core.Enums.Right.none && !Version.HasValue)
                {
                    // authorize this item for user
                    TakeAuthorizationOfRelatedItem(currentUser);
                }

                DataRow drTitle = BOTraining.SelectTitle(TrainingTitleID);

                // The workflow comes from the training title row, not the event row, so events
                // that share a title share its workflow.
                CurrentWorkflow = (BOTraining.WorkflowType)drTitle["workflow"];
                MaxWaitList = dr.IsNull("maxWaitList") ? null : (int?)dr["maxWaitList"];
                StartDate = CommonHelper.GetDate(dr["startDate"]);
                EndDate = CommonHelper.GetDate(dr["endDate"]);
                Location = dr["location"].ToString();
                BufferBefore = CommonHelper.GetInt(dr["bufferBefore"]);
                BufferAfter = CommonHelper.GetInt(dr["bufferAfter"]);
                RoomSize = CommonHelper.GetInt(dr["roomSize"]);

                VirtualSessionCode = dr.IsNull("virtualSessionCode") ? null : dr["virtualSessionCode"].ToString();
                ActivityId = dr.IsNull("activity_id") ? null : (int?)dr["activity_id"];
                GroupId = dr.IsNull("group_id") ? null : (int?)dr["group_id"];
                // GetBool with a false default is used here, so a missing or null flag reads as
                // false.
                IsMsTeams = CommonHelper.GetBool(dr[Columns.IsMsTeams], false);
                IsHybrid = CommonHelper.GetBool(dr[Columns.IsHybrid], false);
                IsVirtual = Convert.ToBoolean(dr["isVirtual"]);
                CourseUnits = dr["courseunits"].ToString();
                DurationMinutes = CommonHelper.GetInt(dr["durationMinutes"]);
                EducationTime = Convert.ToInt32(dr["educationTime"]);
                LearningTypeId = dr["learningType_id"] as int?;
                LearningContent = dr["learningContent"] as string;
                AutoInvitationWeeks = CommonHelper.GetInt(dr["autoInvitationWeeks"]);
                EmailReminderHours = CommonHelper.GetInt(dr["emailReminderHours"]);
                TrainerInfo = dr["trainerInfo"] as string;
                // A null column falls back to 0, so the restriction is off unless the stored value
                // is exactly 1.
                _onlyQualifiedTrainersAllowed = CommonHelper.GetInt(dr["onlyQualifiedTrainersAllowed"], 0) == 1;
                CertificateId = CommonHelper.GetGuidNullable(dr["certificate_id"]);
                InheritEducationTime = Convert.ToBoolean(dr["inheritCreditPoints"]);
                EducationTimeFromTitle = Convert.ToInt32(drTitle["educationTime"]);
                // These dates go through the current user's GetDateTimeString and are stored as
                // strings.
                LatestCancellation = currentUser.GetDateTimeString(dr, "latestCancellation");
                LatestBookingDate = currentUser.GetDateTimeString(dr, "LatestBookingDate");
                VisibleUntil = currentUser.GetDateTimeString(dr, "visibleUntil");
                MailAddresses = dr["notificationMailAddresses"].ToString();
                AutoReleaseWeeks = dr.IsNull("autoReleaseWeeks") ? null : (int?)dr["autoReleaseWeeks"];
                ExpectationMandatory = Convert.ToInt32(dr["expectationMandatory"]) == 1;
                ShowInAppointmentsCalendar = Convert.ToInt32(dr["showInAppointments"]) == 1;
                ShowAppointmentInEducationCard = Convert.ToInt32(dr["isVisibleInEducationCard"]) == 1;
                IsPublished = Convert.ToInt32(dr["isPublished"]) == 1;
                IsArchived = Convert.ToInt32(dr["isArchived"]) == 1;
                _isCancelled = Convert.ToInt32(dr["IsCancelled"]) == 1;
                MinParticipants = dr.IsNull("minParticipants") ? null : (int?)dr["minParticipants"];
                IsHiddenFromLearners = Convert.ToInt32(dr["isHiddenFromLearners"]) == 1;
                // Null isClosed is read as not closed.
                _isClosed = !dr.IsNull("isClosed") && Convert.ToInt32(dr["isClosed"]) == 1;
                _externalLink = dr.IsNull("externalLink") ? string.Empty : dr["externalLink"].ToString();
                _externalLinkLabel = dr.IsNull("externalLinkLabel") ? string.Empty : dr["externalLinkLabel"].ToString();
                // This goes through the property setter, so ChangeDetected fires if the loaded
                // location differs from the value the model held before; organizer_id below is
                // written to the field and does not trigger it.
                this.TrainingLocationID = dr.IsNull("trainingLocation_id") ? null : (Guid?)dr["trainingLocation_id"];
                this.MainFocusId = dr.IsNull("mainFocus_id") ? null : (Guid?)dr["mainFocus_id"]; ;
                _organizer_id = dr.IsNull("organizer_id") ? null : (Guid?)dr["organizer_id"];
                _createdByMandator = CommonHelper.GetGuid(dr["mandator_id"]);
                this._hasRoomBookings = CommonHelper.GetBool(dr["hasRoomBookings"], false);
                // The stored int is turned into a color with Color.FromArgb; a null column keeps
                // Color.Empty.
                _calendarColor = dr.IsNull("calendarColor") ? Color.Empty : Color.FromArgb((int)dr["calendarColor"]);

                IsWaitingListAutomaticallyAdvanced = CommonHelper.GetBool(dr["isWaitingListAutomaticallyAdvanced"], false);

                // Null text columns become null here, not the string.Empty the backing fields
                // start with.
                HintsForParticipants = dr["hintsForParticipants"] == DBNull.Value ? null : dr["hintsForParticipants"].ToString();
                OrganizationalInfo = dr["organizationalInfo"] == DBNull.Value ? null : dr["organizationalInfo"].ToString();
                Participants = dr["participants"] == DBNull.Value ? null : dr["participants"].ToString();

                _bookedUserCount = CommonHelper.GetInt(dr["bookedUserCount"], 0);
                _bookedAllMandatorsUserCount = CommonHelper.GetInt(dr["bookedAllMandatorsUserCount"], 0);
                // The status column is read as a string and mapped to a BookingStatus value by
                // BOTraining.ParseBookingStatus.
                _trainingStatusCode = BOTraining.ParseBookingStatus(dr["trainingStatusCode"].ToString());
                _multiAssignment = CommonHelper.GetBool(dr["multiAssignment"], false);
                _hasOvernightInformation = CommonHelper.GetBool(dr["hasOvernightInformation"], false);

                // load trainers
                DataTable dtTrainers = BOTrainers.SelectForTraining(this.Id.Value);
                // Clearing first keeps a reload from duplicating ids already in the list.
                this.Trainers.Clear();
                foreach (DataRow drTrainer in dtTrainers.Rows)
                {
                    this.Trainers.Add((Guid)drTrainer["id"]);
                    // For a trainer row with a non-null deleted column, the first name is replaced
                    // by the user's anonymised name and the last name is emptied, before the
                    // display name is built.
                    if (!drTrainer.IsNull("deleted"))
                    {
                        drTrainer["firstname"] = currentUser.AnonymisedUserName();
                        drTrainer["lastname"] = string.Empty;
                    }
                    // First and last name are joined with a space and trimmed, so an anonymised
                    // trainer with an empty last name loses the trailing space. For example, rows
                    // "A B" then "C D" give "A B, C D".
                    string sTrainer = drTrainer["firstName"].ToString() + " " + drTrainer["lastName"].ToString();
                    if (string.IsNullOrEmpty(_trainersNames))
                        _trainersNames = sTrainer.Trim();
                    else
                        _trainersNames = _trainersNames + ", " + sTrainer.Trim();
                    if (!drTrainer.IsNull("virtualSessionCode"))
                        _trainersVirtualSessionCodes[(Guid)drTrainer["id"]] = drTrainer["virtualSessionCode"].ToString();
                }
                // A new list is built from the loaded ids, so later edits to Trainers do not
                // change this snapshot.
                _originalTrainers = new List<Guid>(Trainers);

                // load hotels
                dtTrainers = BOHotels.GetHotelsForTrainingEvent(this.Id.Value);
                this.Hotels.Clear();
                foreach (DataRow drHotel in dtTrainers.Rows)
                    this.Hotels.Add((Guid)drHotel["hotel_id"]);
                _originalHotels = new List<Guid>(Hotels);

                this.LoadAnnotations(currentUser);

                // load rooms
                dtTrainers = BOTrainingLocations.GetRoomsForTraining(this.Id.Value);
                this.Rooms.Clear();
                // Field<Guid> requires a non-null room_id in every row; each id is appended in
                // table order.
                this.Rooms.AddRange(dtTrainers.AsEnumerable().Select(room => room.Field<Guid>("room_id")));
                this._originalRooms = new List<Guid>(this.Rooms);

                // load media
                dtTrainers = BOTrainingLocations.GetMediaForItem(this.Id.Value);
                this.Media.Clear();
                // Dictionary.Add throws on a repeated media_id; a null quantity is stored as 0.
                foreach (DataRow mediaRow in dtTrainers.Rows)
                    this.Media.Add((Guid)mediaRow["media_id"], CommonHelper.GetInt(mediaRow["quantity"], 0));
                // Copying into a new dictionary keeps the loaded quantities apart from later edits
                // to Media.
                this._originalMedia = new Dictionary<Guid, int>(this.Media);

                // Seats are refreshed after rooms and media have been loaded.
                UpdateSeats(currentUser);

                // load contact persons
                dtTrainers = BOTraining.GetContactPersons(this.Id.Value);
                this._contactPersons.Clear();
                // Unlike the other tables, a null contact-person table is tolerated and leaves the
                // dictionary empty; a repeated user_id would make Add throw.
                if (dtTrainers != null)
                {
                    foreach (DataRow drPerson in dtTrainers.Rows)
                        this._contactPersons.Add((int)drPerson["user_id"], drPerson["fullName"].ToString());
                }

                // The agenda is loaded last, after all the event's own columns have been read.
                LoadTrainingEventAgenda();
            }
        }

        #endregion
        #endregion
    }
}
