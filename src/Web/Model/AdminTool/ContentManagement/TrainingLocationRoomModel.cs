/*
 * Edits one room of a training location, together with a map from media type id to quantity.
 * Scalar setters mark the model changed only on a real change. Edits to the map count only when
 * they go through AddMediaType or RemoveMediaType. Loading reads the room row and then its media
 * type rows. Saving writes the room row, compares the stored media types with the map, and only
 * when they differ deletes the stored set and reapplies every entry. Validate applies the title
 * rules through InvalidResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model;
using static Veldabex.BizObjects.BOTrainingLocations;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    [ComVisible(true)]
    public class TrainingLocationRoomModel : AnnotationsModelBase, ITitledModel
    {
        #region Private

        /// <summary>
        /// Keys are media type ids and values are quantities. Direct edits through the MediaTypes
        /// dictionary do not call ChangeDetected.
        /// </summary>
        Dictionary<Guid, int> _mediaTypes = new Dictionary<Guid, int>();
        private Guid? _location_id;
        private Guid? _category_id;
        private string _title;
        private string _titleForLearners;

        private int? _maxParticipants;
        private string _roomNumber;
        private string _seatingType;
        private string _contactPerson;
        private decimal? _roomCosts;

        private int _sortOrder;

        private TrainingLocationStatus _status;
        /// <summary>
        /// Holds the status of the parent location. It is read-only here, filled only by
        /// LoadDataFromDatabase, and never saved.
        /// </summary>
        private TrainingLocationStatus? _locationStatus;

        #endregion

        #region Propertys

        /// <summary>
        /// The setter does not call ChangeDetected. It must be non-null before saving, because
        /// SaveDataToDatabase reads Location_id.Value, which throws InvalidOperationException when
        /// it is null.
        /// </summary>
        public Guid? Location_id
        {
            get { return _location_id; }
            set { _location_id = value; }
        }

        public Guid? Category_id
        {
            get { return _category_id; }
            set { if (_category_id != value) { ChangeDetected(); _category_id = value; } }
        }

        public string Title
        {
            get { return _title; }
            set { if (_title != value) { ChangeDetected(); _title = value; } }
        }
        public string TitleForLearners
        {
            get { return _titleForLearners; }
            set { if (_titleForLearners != value) { ChangeDetected(); _titleForLearners = value; } }
        }

        public int? MaxParticipants
        {
            get { return _maxParticipants; }
            set { if (_maxParticipants != value) { ChangeDetected(); _maxParticipants = value; } }
        }

        public string RoomNumber
        {
            get { return _roomNumber; }
            set { if (_roomNumber != value) { ChangeDetected(); _roomNumber = value; } }
        }

        public string SeatingType
        {
            get { return _seatingType; }
            set { if (_seatingType != value) { ChangeDetected(); _seatingType = value; } }
        }

        public string ContactPerson
        {
            get { return _contactPerson; }
            set { if (_contactPerson != value) { ChangeDetected(); _contactPerson = value; } }
        }
        public decimal? RoomCosts
        {
            get { return _roomCosts; }
            set { if (_roomCosts != value) { ChangeDetected(); _roomCosts = value; } }
        }

        public int SortOrder
        {
            get { return _sortOrder; }
            set { if (_sortOrder != value) { ChangeDetected(); _sortOrder = value; } }
        }
        public TrainingLocationStatus Status
        {
            get { return _status; }
            set { if (_status != value) { ChangeDetected(); _status = value; } }
        }
        public TrainingLocationStatus? LocationStatus
        {
            get { return _locationStatus; }
        }
        public Dictionary<Guid, int> MediaTypes
        {
            get { return _mediaTypes; }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for an id already present, so to change a
        /// quantity you must remove the entry first.
        /// </summary>
        public void AddMediaType(Guid mediaType_id, int quantity)
        {
            _mediaTypes.Add(mediaType_id, quantity);
            ChangeDetected();
        }

        public void RemoveMediaType(Guid mediaType_id)
        {
            // Remove returns false for an absent id, so removing an unknown media type does not
            // mark the model changed.
            if (_mediaTypes.Remove(mediaType_id))
                ChangeDetected();
        }

        public string ModelTitle
        {
            get { return Title; }
        }

        #endregion

        #region Public Methods

        public TrainingLocationRoomModel() : base()
        {
            // A null Id makes LoadDataFromDatabase take the new-object branch unless Id is set
            // beforehand.
            Id = null;
        }

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (Id.HasValue)
            {
                DataRow row = BOTrainingLocations.GetTrainingLocationRoom(Id.Value);

                // There is no else branch, so an id without a stored row leaves the model's
                // current values untouched.
                if (row != null)
                {
                    #region Set Properties from result data
                    Location_id = CommonHelper.GetGuid(row["location_id"]);
                    Category_id = CommonHelper.GetGuid(row["category_id"]);
                    Title = row["title"].ToString();
                    TitleForLearners = row["titleForLearners"].ToString();
                    MaxParticipants = CommonHelper.GetInt(row["maxParticipants"]);
                    RoomNumber = row["roomNumber"] != DBNull.Value ? row["roomNumber"].ToString() : "";
                    SeatingType = row["seatingType"] != DBNull.Value ? row["seatingType"].ToString() : "";
                    Status = (TrainingLocationStatus)CommonHelper.GetInt(row["status"], 0);
                    ContactPerson = row["contactPerson"].ToString();
                    RoomCosts = CommonHelper.GetDecimal(row["roomCosts"]);
                    SortOrder = CommonHelper.GetInt(row["sortOrder"],0);
                    _createdByMandator = CommonHelper.GetGuid(row["mandator_id"]);
                    // A missing locationStatus column value falls back to 0 before the cast.
                    _locationStatus = (TrainingLocationStatus)CommonHelper.GetInt(row["locationStatus"], 0);

                    //Load MediaTypes
                    DataTable mediatypesTab = BOTrainingLocations.GetTrainingLocationRoomMediaTypes(Id.Value, currentUser.LanguageId);
                    // Clearing first lets a second load run without Add throwing on keys kept from
                    // the previous load. Duplicate mediaType_id rows would still throw.
                    MediaTypes.Clear();
                    foreach (DataRow mtRow in mediatypesTab.Rows)
                        MediaTypes.Add(CommonHelper.GetGuid(mtRow["mediaType_id"]), CommonHelper.GetInt(mtRow["quantity"], 0));

                    LoadAnnotations(currentUser);
                    #endregion
                }
            }
            else
            {
                //Setting the default value for new businessobject
                Id = Guid.NewGuid();
                Title = "";
                TitleForLearners = "";
                Status = TrainingLocationStatus.InActive;
            }
        }
        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Declared outside the HasChanged branch, so it stays false when nothing changed and
            // the media type write below is skipped.
            bool mediaTypesModified = false;

            if (HasChanged)
            {
                bool newData = false;
                if (!Id.HasValue)
                {
                    Id = Guid.NewGuid();
                    newData = true;
                }

                // This fails with InvalidOperationException when Location_id is null.
                BOTrainingLocations.SaveTrainingLocationRoom(currentUser.UserId, Id.Value,
                   Location_id.Value, Category_id, Title, TitleForLearners, MaxParticipants,
                   RoomNumber, SeatingType, Status, ContactPerson, RoomCosts, SortOrder, null);

                //Save mediatypes, only when changed
                DataTable mediatypesTable = BOTrainingLocations.GetTrainingLocationRoomMediaTypes(Id.Value, currentUser.LanguageId);
                // The row counts are compared first. For example, 2 stored rows against 3 entries
                // counts as modified without scanning rows. With equal counts, every stored row
                // must appear in the map with the same quantity. Because keys are unique, this
                // means the two sets are equal. For example, stored {A:2, B:1} against the map
                // {A:2, B:3} differs on B and counts as modified.
                if (mediatypesTable.Rows.Count != MediaTypes.Count)
                    mediaTypesModified = true;
                else
                    foreach (DataRow tableRow in mediatypesTable.Rows)
                        if (!MediaTypes.ContainsKey(CommonHelper.GetGuid(tableRow["mediaType_id"])) ||
                            MediaTypes[CommonHelper.GetGuid(tableRow["mediaType_id"])] != CommonHelper.GetInt(tableRow["quantity"], 0))
                        {
                            mediaTypesModified = true;
                            break;
                        }

                // The stored set is deleted only when rows exist, so a new room with no stored
                // media types skips the delete.
                if (mediaTypesModified && mediatypesTable.Rows.Count > 0)
                    BOTrainingLocations.RemoveMediaTypeFromTrainingRoom(Id.Value, null);

                if (newData)
                {
                    currentUser.LogAction(EnumAction.ActNewRoom, string.Format("Room '{0}' created.", Title), 0, Id);
                }
                else
                {
                    currentUser.LogAction(EnumAction.ActEditRoom, string.Format("Room '{0}' modified.", Title), 0, Id);
                }
            }
            // Every map entry is reapplied after the delete. If the map is empty while rows were
            // stored, the counts differ, the stored rows are deleted, and none are reapplied.
            if (mediaTypesModified)
            {
                foreach (Guid mtid in MediaTypes.Keys)
                    BOTrainingLocations.ApplyMediaTypeToTrainingRoom(Id.Value, mtid, MediaTypes[mtid]);
            }
            // Unlike the scalar fields, annotations are saved on every call, even when HasChanged
            // is false.
            SaveAnnotations(currentUser);
        }

        #region Protected Methods

        /// <summary>
        /// There is no try/catch here, so an exception from ResourceString propagates to the
        /// caller. An empty Title gives one required result. A 255-character Title gives one
        /// TooLong result. An overlong TitleForLearners adds a further result.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
        {
            List<ValidationResult> errors = new List<ValidationResult>();

            if (string.IsNullOrEmpty(Title))
                errors.Add(InvalidResult("AdminTool.General.Error.TitleNotEmptyMessage", "AdminTool.General.Caption.Title", mandator));
            else if (Title.Length > 254)
                errors.Add(InvalidResult("AdminTool.General.Error.Title.TooLong", "AdminTool.General.Caption.Title", mandator));
            if (!string.IsNullOrEmpty(TitleForLearners) && TitleForLearners.Length > 254)
                errors.Add(InvalidResult("AdminTool.General.Error.Title.TooLong", "ThemaImportTitleForLearners", mandator));
            return errors;
        }


        /// <summary>
        /// Both keys are resolved through the mandator; the control caption becomes the result's
        /// only member name.
        /// </summary>
        protected ValidationResult InvalidResult(string errorMessageResourceKey, string controlNameResourceKey, Mandator mandator)
        {
            return new ValidationResult(mandator.ResourceString(errorMessageResourceKey),
                new[] { mandator.ResourceString(controlNameResourceKey) });
        }

        #endregion
        #endregion
    }
}
