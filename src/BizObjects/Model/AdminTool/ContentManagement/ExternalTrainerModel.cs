/*
 * Holds the editable data of one external trainer for the admin tool and moves it to and from
 * storage through BOTrainers. Each setter calls ChangeDetected only when the new value differs
 * from the stored one, so assigning an equal value leaves the change state alone.
 * LoadDataFromDatabase reads the row for Id through those same setters. SaveDataToDatabase either
 * changes the existing row or creates a new one and keeps the returned Id. Validate checks the two
 * name fields, and loading needs Id to be set first, otherwise it only logs a warning.
 */
namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Veldabex.Core;
    using Veldabex.Core.DTO;
    using Veldabex.Web.Model.AdminTool;
    using WELRODOR.Utils;

    [Serializable]
    [ComVisible(true)]
    public class ExternalTrainerModel : AbstractModelBase<Guid>, ITitledModel
    {
        /// <summary>
        /// Backing fields for the tracked properties below; assign them through the properties so
        /// that ChangeDetected runs.
        /// </summary>
        private string _lastName;
        private string _firstName;
        private string _phone;
        private string _eMail;
        private string _company;
        private string _street;
        private string _zip;
        private string _city;
        private string _description;
        private bool _isQualifiedTrainer;
        private string _fee;
        private int? _contactPersonId;

        public string LastName
        {
            get => _lastName;

            set
            {
                // Plain string comparison: null and an empty string count as different, so
                // replacing null with an empty string still counts as a change.
                if (_lastName != value)
                {
                    // ChangeDetected is called before the field takes the new value, so at that
                    // moment the field still holds the old value.
                    ChangeDetected();
                    _lastName = value;
                }
            }
        }

        public string FirstName
        {
            get => _firstName;

            set
            {
                if (_firstName != value)
                {
                    ChangeDetected();
                    _firstName = value;
                }
            }
        }

        public string Email
        {
            get => _eMail;

            set
            {
                if (_eMail != value)
                {
                    this.ChangeDetected();
                    this._eMail = value;
                }
            }
        }

        public string Company
        {
            get => this._company;

            set
            {
                if (this._company != value)
                {
                    this.ChangeDetected();
                    this._company = value;
                }
            }
        }

        public string Street
        {
            get => this._street;

            set
            {
                if (this._street != value)
                {
                    this.ChangeDetected();
                    this._street = value;
                }
            }
        }

        public string Zip
        {
            get => this._zip;

            set
            {
                if (this._zip != value)
                {
                    this.ChangeDetected();
                    this._zip = value;
                }
            }
        }

        public string City
        {
            get => this._city;

            set
            {
                if (this._city != value)
                {
                    this.ChangeDetected();
                    this._city = value;
                }
            }
        }

        public string Phone
        {
            get => _phone;

            set
            {
                if (_phone != value)
                {
                    this.ChangeDetected();
                    this._phone = value;
                }
            }
        }

        public string Description
        {
            get => this._description;

            set
            {
                if (this._description != value)
                {
                    ChangeDetected();
                    _description = value;
                }
            }
        }

        public bool IsQualifiedTrainer
        {
            get => _isQualifiedTrainer;

            set
            {
                if (_isQualifiedTrainer != value)
                {
                    ChangeDetected();
                    _isQualifiedTrainer = value;
                }
            }
        }

        public string Fee
        {
            get => this._fee;

            set
            {
                if (this._fee != value)
                {
                    this.ChangeDetected();
                    this._fee = value;
                }
            }
        }

        public int? ContactPersonId
        {
            get
            {
                return this._contactPersonId;
            }

            set
            {
                // Lifted comparison on int?: null to 5 or 5 to null counts as a change, while null
                // to null does not.
                if (this._contactPersonId != value)
                {
                    this.ChangeDetected();
                    this._contactPersonId = value;
                }
            }
        }

        /// <summary>
        /// Joins both names with one space; a null name becomes empty in the interpolation, so a
        /// missing first name gives a title that starts with a space.
        /// </summary>
        public string ModelTitle => $"{FirstName} {LastName}";

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Without an Id there is no row to read, so the model keeps its current values.
            if (!Id.HasValue)
            {
                log.Warn("LoadDataFromDatabase() called when ExternalTrainerModel has null Id");
                return;
            }

            var dataRow = BOTrainers.Select(Id.Value);

            // A missing row is logged as fatal but not thrown, so the caller gets back the model
            // with its prior values.
            if (dataRow == null)
            {
                log.FatalFormat("Could not find trainer {0}", Id.Value);

                return;
            }

            // Every assignment goes through a tracking setter, so loading calls ChangeDetected
            // once for each field whose value differs from the row.
            LastName = dataRow["lastName"].ToString();
            FirstName = dataRow["firstName"].ToString();
            Phone = dataRow["telephoneNumber"].ToString();
            Email = dataRow["email"].ToString();
            Company = dataRow["company"].ToString();
            Street = dataRow["street"].ToString();
            Zip = dataRow["zip"].ToString();
            City = dataRow["city"].ToString();
            Fee = dataRow["fee"].ToString();
            Description = dataRow["description"].ToString();
            // The flag is true only when the column converts to exactly 1; any other number reads
            // as false.
            IsQualifiedTrainer = dataRow["isQualifiedTrainer"].GetInt(0) == 1;
            ContactPersonId = dataRow["contactPersonID"].GetInt();
        }

        /// <summary>
        /// Plain auto-property: its setter does not call ChangeDetected, so changing it does not
        /// mark the model as changed.
        /// </summary>
        [NotViewEquatable]
        public int TabIndex { get; set; }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // With an Id the existing row is changed in place; otherwise a row is created for the
            // user's MandantId and the returned id becomes Id, so a second save takes the change
            // path.
            if (Id.HasValue)
                BOTrainers.Change(Id.Value, LastName, FirstName, Phone, Email, Company, Street, Zip, City, Fee, Description, ContactPersonId, IsQualifiedTrainer);
            else
                Id = BOTrainers.Create(currentUser.MandantId, currentUser.Mandator.TrainingsMultiMandator, null, LastName, FirstName, Phone, Email, Company, Street, Zip, City, Fee, Description, ContactPersonId, IsQualifiedTrainer, false);
        }

        /// <summary>
        /// Validiert das aktuelle Modell
        /// </summary>
        /// <param name="validationContext"></param>
        /// <param name="currentUser">The current user</param>
        /// <returns>Liste von Problemen</returns>
        public List<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
        {
            var result = new List<ValidationResult>();

            // IsNullOrWhiteSpace treats a name of only spaces as empty; both checks always run, so
            // a model with neither name returns two results.
            if (String.IsNullOrWhiteSpace(LastName))
            {
                result.Add(new ValidationResult(currentUser.ResourceString("TrainerLastnameEmpty")));
            }
            if (String.IsNullOrWhiteSpace(FirstName))
            {
                result.Add(new ValidationResult(currentUser.ResourceString("TrainerFirstnameEmpty")));
            }

            return result;
        }
    }
}
