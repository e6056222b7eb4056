/*
 * Holds one editable training location record for the admin tool, loading it from a data row
 * returned by BOTrainingLocations and writing it back through the same business object. Most
 * scalar setters call ChangeDetected only when the new value differs, and HasChanged adds the
 * change state of the two owned Address objects, so SaveDataToDatabase skips all writes when
 * nothing changed. Loading has three paths. With a stored row it fills every field. With an Id but
 * no row it sets only the titles to the mandator name. With no Id it assigns a new Guid and empty
 * defaults. Saving writes both addresses before the location row so their ids can be passed along,
 * then logs a create or edit action and saves annotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Runtime.InteropServices;
using System.Web;
using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model;
using static Veldabex.BizObjects.BOOrganisationUnits;
using static Veldabex.BizObjects.BOTrainingLocations;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    [ComVisible(true)]
    public class TrainingLocationModel : AnnotationsModelBase, ITitledModel
    {
        private string _title;
        private string _titleForLearners;
        private string _lockbox;
        private string _phoneNumber;
        private string _faxNumber;
        private string _email;
        private string _homepage;
        private string _contactPerson;
        private DateTime? _created;
        private string _createdBy;
        private DateTime? _modified;
        private int? _modifiedByUserId;
        private string _modifiedBy;
        private TrainingLocationStatus _status;
        private string _info;
        private string _comment;
        private int? _sortOrder;
        /// <summary>
        /// Starts at 0 rather than null, so a model that was never loaded from a row reports 0. A
        /// loaded row replaces it and may set it to null.
        /// </summary>
        private int? _createdByUserId = 0;
        private int _timeToCancel;
        /// <summary>
        /// Both addresses are created eagerly, so HasChanged and SaveDataToDatabase can dereference
        /// them on a model that has not been loaded.
        /// </summary>
        private Address _parkingAddress = new Address();
        private Address _address = new Address();

        /// <summary>
        /// The Address and ParkingAddress setters never call ChangeDetected, so edits to either
        /// address are only seen through each Address's own HasChanged, which this override folds
        /// in.
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                return base.HasChanged || Address.HasChanged || ParkingAddress.HasChanged;
            }
        }

        public string Title
        {
            get { return _title; }
            // Comparing before assigning means that re-assigning an equal value does not mark the
            // model changed. LoadDataFromDatabase also assigns through these setters, so each
            // value that differs from the current one calls ChangeDetected during loading.
            set { if (_title != value) { ChangeDetected(); _title = value; } }
        }
        public string TitleForLearners
        {
            get { return _titleForLearners; }
            set { if (_titleForLearners != value) { ChangeDetected(); _titleForLearners = value; } }
        }
        public string Lockbox
        {
            get { return _lockbox; }
            set { if (_lockbox != value) { ChangeDetected(); _lockbox = value; } }
        }
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { if (_phoneNumber != value) { ChangeDetected(); _phoneNumber = value; } }
        }
        public string FaxNumber
        {
            get { return _faxNumber; }
            set { if (_faxNumber != value) { ChangeDetected(); _faxNumber = value; } }
        }
        public string Email
        {
            get { return _email; }
            set { if (_email != value) { ChangeDetected(); _email = value; } }
        }
        public string Homepage
        {
            get { return _homepage; }
            set { if (_homepage != value) { ChangeDetected(); _homepage = value; } }
        }
        public string ContactPerson
        {
            get { return _contactPerson; }
            set { if (_contactPerson != value) { ChangeDetected(); _contactPerson = value; } }
        }
        /// <summary>
        /// This and the audit properties below have no setters; only LoadDataFromDatabase fills
        /// their fields from the stored row.
        /// </summary>
        public DateTime? Created
        {
            get { return _created; }
        }

        public string CreatedBy
        {
            get { return _createdBy; }
        }
        public int? CreatedByUserId
        {
            get { return _createdByUserId; }
        }
        public DateTime? Modified
        {
            get { return _modified; }
        }
        public int? ModifiedByUserid
        {
            get { return _modifiedByUserId; }
        }
        public string ModifiedBy
        {
            get { return _modifiedBy; }
        }
        public TrainingLocationStatus Status
        {
            get { return _status; }
            set { if (_status != value) { ChangeDetected(); _status = value; } }
        }
        public string Info
        {
            get { return _info; }
            set { if (_info != value) { ChangeDetected(); _info = value; } }
        }
        public string Comment
        {
            get { return _comment; }
            set { if (_comment != value) { ChangeDetected(); _comment = value; } }
        }
        public int? SortOrder
        {
            get { return _sortOrder; }
            set { if (_sortOrder != value) { ChangeDetected(); _sortOrder = value; } }
        }
        public int TimeToCancel
        {
            get { return _timeToCancel; }
            set { if (_timeToCancel != value) { ChangeDetected(); _timeToCancel = value; } }
        }
        /// <summary>
        /// Replacing an address does not call ChangeDetected; dirtiness comes only from the
        /// Address's own HasChanged.
        /// </summary>
        public Address ParkingAddress
        {
            get { return _parkingAddress; }
            set { _parkingAddress = value; }
        }
        public Address Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Satisfies ITitledModel by exposing Title unchanged.
        /// </summary>
        public string ModelTitle
        {
            get { return Title; }
        }

        #region Public Methods

        public TrainingLocationModel() : base()
        {
        }

        /// <summary>
        /// Title is required and limited to 254 characters, while TitleForLearners is optional and
        /// only its length is checked. For example, an empty Title plus a 300-character
        /// TitleForLearners yields two results, and a 255-character Title alone yields one TooLong
        /// result. Member names are the localized caption strings, not property names. An empty
        /// list means valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
        {
            List<ValidationResult> errors = new List<ValidationResult>();

            try
            {
                if (string.IsNullOrEmpty(Title))
                    errors.Add(new ValidationResult(mandator.ResourceString(@"AdminTool.General.Error.TitleNotEmptyMessage"),
                        new[] { mandator.ResourceString(@"AdminTool.General.Caption.Title") }));
                else if (Title.Length > 254)
                    errors.Add(new ValidationResult(mandator.ResourceString(@"AdminTool.General.Error.Title.TooLong"),
                        new[] { mandator.ResourceString(@"AdminTool.General.Caption.Title") }));
                if (!string.IsNullOrEmpty(TitleForLearners) && TitleForLearners.Length > 254)
                    errors.Add(new ValidationResult(mandator.ResourceString(@"AdminTool.General.Error.Title.TooLong"),
                        new[] { mandator.ResourceString(@"ThemaImportTitleForLearners") }));
            }
            catch (ValidationException vex)
            {
                // A ValidationException raised while building results is returned as one more
                // result instead of propagating.
                errors.Add(vex.ValidationResult);
            }
            catch (Exception ex)
            {
                // Any other failure becomes a result carrying only the exception message, with no
                // member names.
                errors.Add(new ValidationResult(ex.Message));
            }
            return errors;
        }
        [NotViewEquatable]
        public ModifiedData ModifiedData
        {
            get
            {
                // Creation data is always copied. Modification data is copied only when the
                // modifier's user id is above 0 and the modifier name is non-empty. With a null or
                // 0 modifiedBy_user_id, Modified and ModifiedBy stay as in EmptyData.
                ModifiedData modifiedData = ModifiedData.EmptyData;
                modifiedData.Created = _created;
                modifiedData.CreatedBy = CreatedBy;
                if (_modifiedByUserId.HasValue && _modifiedByUserId.Value > 0 && !string.IsNullOrEmpty(_modifiedBy))
                {
                    modifiedData.Modified = _modified;
                    modifiedData.ModifiedBy = _modifiedBy;
                }
                return modifiedData;
            }
        }
        #endregion

        #region Protected Methods

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (Id.HasValue)
            {
                DataRow row = BOTrainingLocations.GetTrainingLocation(Id.Value);

                // When the id has no stored row, the else branch below sets only the two titles,
                // and every other field keeps its current value.
                if (row != null)
                {
                    #region Set Properties from result data

                    // ToString on a DBNull column yields an empty string, so null text columns
                    // load as "" rather than null.
                    Title = row["title"].ToString();
                    TitleForLearners = row["titleForLearners"].ToString();
                    Lockbox = row["lockbox"].ToString();
                    PhoneNumber = row["phoneNumber"].ToString();
                    FaxNumber = row["faxNumber"].ToString();
                    Email = row["email"].ToString();
                    Homepage = row["homepage"].ToString();
                    ContactPerson = row["contactPerson"].ToString();

                    // A missing status falls back to 0 before the cast to the enum.
                    Status = (TrainingLocationStatus)CommonHelper.GetInt(row["status"], 0);
                    Info = row["info"].ToString();
                    Comment = row["comment"].ToString();
                    TimeToCancel = CommonHelper.GetInt(row["timeToCancel"], 0);

                    // The field is inherited; it records which mandator owns the row.
                    _createdByMandator = CommonHelper.GetGuid(row["mandator_id"]);
                    _created = CommonHelper.GetDate(row["created"]);
                    // The `as int?` cast yields null for DBNull and for any value that is not a
                    // boxed int.
                    _createdByUserId = row["createdBy_user_id"] as int?;
                    _createdBy = row["createdBy"].ToString();
                    _modified = CommonHelper.GetDate(row["modified"]);
                    // Unlike CreatedBy above, `as string` keeps DBNull as null, and a null here
                    // makes ModifiedData omit the modification fields.
                    _modifiedBy = row["modifiedBy"] as string;
                    _modifiedByUserId = row["modifiedBy_user_id"] as int?;
                    LoadAnnotations(currentUser);
                    // The default empty Address is replaced by one bound to the stored id, and its
                    // own data is then loaded. The same is done for the parking address.
                    Address = new Address(CommonHelper.GetGuid(row["address_id"]));
                    Address.LoadDataFromDatabase();
                    ParkingAddress = new Address(CommonHelper.GetGuid(row["parkingAddress_id"]));
                    ParkingAddress.LoadDataFromDatabase();

                    #endregion
                }
                else
                {
                    //Setting the default value for sql added businessobject
                    Title = currentUser.Mandator.Name;
                    TitleForLearners = currentUser.Mandator.Name;
                }
            }
            else
            {
                //Setting the default value for new businessobject
                Id = Guid.NewGuid();
                Title = "";
                TitleForLearners = "";
                Lockbox = "";
                PhoneNumber = "";
                FaxNumber = "";
                Email = "";
                Homepage = "";
                ContactPerson = "";
                Status = TrainingLocationStatus.InActive;
                Info = "";
                Comment = "";
            }
        }
        /// <summary>
        /// When HasChanged is false, nothing is written, including annotations.
        /// </summary>
        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            if (HasChanged)
            {
                bool newData = false;
                // newData is true only when Id is still null at save time; any Id already assigned
                // leads to the edit log entry.
                if (!Id.HasValue)
                {
                    Id = Guid.NewGuid();
                    newData = true;
                }
                // Both addresses are saved first so that their Ids are available to pass into the
                // location row.
                Address.SaveDataToDatabase(currentUser);
                ParkingAddress.SaveDataToDatabase(currentUser);
                BOTrainingLocations.SaveTrainingLocation(currentUser.UserId, currentUser.MandantId, Id.Value, Title, TitleForLearners, Lockbox,
                    PhoneNumber, FaxNumber, Email, Homepage, ContactPerson, Status, Info, Comment,
                    SortOrder, TimeToCancel, Address.Id, ParkingAddress.Id, null);
                if (newData)
                {
                    currentUser.LogAction(EnumAction.ActNewLocation, string.Format("Location '{0}' created.",Title), 0, Id);
                }
                else
                {
                    currentUser.LogAction(EnumAction.ActEditLocation, string.Format("Location '{0}' modified.", Title), 0, Id);
                }
                // Annotations are saved after the location row, inside the same HasChanged branch.
                SaveAnnotations(currentUser);
            }
        }
        #endregion
    }
}
