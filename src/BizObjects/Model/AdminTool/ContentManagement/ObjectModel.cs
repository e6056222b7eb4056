/*
 * Represents a stored object record with type, mandator, titles, description, modification data
 * and version. It records edits in _hasObjectChanged, so saving writes only after a tracked
 * property changed. Most setters go through TrackChange with that flag; Type compares and sets the
 * flag itself, and Version clears _isInitialized instead. Loading reads the row for Id and Version
 * through BOObjects and maps it onto this instance, while saving calls BOObjects.ChangeObject and
 * takes back the id and new version it reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using log4net;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    public class ObjectModel : AbstractModelBase<Guid>, ITitledModel, IEquatable<ObjectModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ObjectModel));

        /// <summary>
        /// Set by property setters and read by SaveDataToDatabase, Equals and GetHashCode.
        /// </summary>
        protected bool _hasObjectChanged;
        /// <summary>
        /// Creates a new BOObjects on every access.
        /// </summary>
        protected IObjectData ObjectData => new BOObjects();

        private ModifiedData _modifiedData = BizObjects.ModifiedData.EmptyData;
        private Guid _mandatorId;
        private string _title;
        private string _titleForLearners;
        private string _description;
        private int? _version;
        private BOObjects.ObjectType _type;

        [NotViewEquatable]
        public BOObjects.ObjectType Type
        {
            get => _type;
            set
            {
                // Assigning the current type again leaves the change flag untouched.
                if (value == _type) return;
                _type = value;
                _hasObjectChanged = true;
            }
        }

        public string Title
        {
            get => _title;
            set => _title = TrackChange(value, _title, ref _hasObjectChanged);
        }

        public string TitleForLearners
        {
            get => _titleForLearners;
            set => _titleForLearners = TrackChange(value, _titleForLearners, ref _hasObjectChanged);
        }

        public string Description
        {
            get => _description;
            set => _description = TrackChange(value, _description, ref _hasObjectChanged);
        }

        [NotViewEquatable]
        public Guid MandatorId
        {
            get => _mandatorId;
            set => _mandatorId = TrackChange(value, _mandatorId, ref _hasObjectChanged);
        }

        [NotViewEquatable]
        public ModifiedData ModifiedData
        {
            get => _modifiedData;
            set => _modifiedData = TrackChange(value, _modifiedData, ref _hasObjectChanged);
        }

        [NotViewEquatable]
        public int? Version
        {
            get => _version;
            set
            {
                // Version selects which row LoadDataFromDatabase reads, so only a different value
                // clears the base's _isInitialized flag. The change flag is not set, since
                // ChangeObject is not passed the version.
                if (_version != value)
                {
                    _isInitialized = false;
                }
                _version = value;
            }
        }

        public string ModelTitle => Title;  // used by ITitledModel

        [NotViewEquatable]
        public int? DeletedByUserId { get; internal set; }

        [NotViewEquatable]
        public string DeletedBy { get; internal set; }

        [NotViewEquatable]
        public DateTime? DeletedDate { get; internal set; }

        /// <summary>
        /// Title must be non-empty and at most 255 characters: a whitespace-only title such as "  "
        /// passes, and a 256-character one yields the TooLong error. Derived models may override
        /// this to add checks.
        /// </summary>
        public virtual List<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
        {
            var results = new List<ValidationResult>();
            if (string.IsNullOrEmpty(Title))
            {
                results.Add(InvalidResult("AdminTool.General.Error.TitleNotEmptyMessage", "AdminTool.General.Caption.Title", mandator));
            }
            else if (Title.Length > 255)
            {
                results.Add(InvalidResult("AdminTool.General.Error.Title.TooLong", "AdminTool.General.Caption.Title", mandator));
            }
            return results;
        }

        /// <summary>
        /// Both the message and the member name are looked up as mandator resource strings, so the
        /// member name is a localized caption rather than a property name.
        /// </summary>
        protected ValidationResult InvalidResult(string errorMessageResourceKey, string controlNameResourceKey, Mandator mandator)
            => new ValidationResult(mandator.ResourceString(errorMessageResourceKey), new[] { mandator.ResourceString(controlNameResourceKey) });
        
        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // A missing Id or a missing row only logs a warning and returns, leaving the current
            // values as they were.
            if (!Id.HasValue)
            {
                Log.Warn("LoadDataFromDatabase() called when Id is null");
                return;
            }

            DataRow objectRow = BOObjects.GetObject(Id.Value, Version);
            if (objectRow == null)
            {
                Log.WarnFormat("Failed to retrieve tblObject row for Id '{0}' when calling LoadFromDatabase.", Id.Value);
                return;
            }

            BOObjects.MapRowToObject(objectRow, this);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Nothing is written unless a tracked setter recorded a change.
            if (!_hasObjectChanged)
            {
                return;
            }

            Guid? id = Id;
            int newVersion;
            // id is passed by reference and read back afterwards, and newVersion receives the
            // version reported by the call.
            BOObjects.ChangeObject(Type, ref id, MandatorId, Title, TitleForLearners, Description, currentUser, out newVersion);

            if (!id.HasValue)
            {
                throw new Exception("Failed to return valid Id when saving ObjectModel");
            }
            Id = id;
            // Assigning a different version here also clears _isInitialized through the Version
            // setter.
            Version = newVersion;
        }

        public bool Equals(ObjectModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The change flag is part of equality, so two models with identical values differ if
            // only one of them was edited. Id and the deletion properties are not compared.
            return
                _hasObjectChanged == other._hasObjectChanged
                && _mandatorId.Equals(other._mandatorId)
                && string.Equals(_title, other._title)
                && string.Equals(_titleForLearners, other._titleForLearners)
                && string.Equals(_description, other._description)
                && _modifiedData.Equals(other._modifiedData)
                && _version == other._version
                && _type == other._type;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is ObjectModel other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields Equals compares, using 0 for null references, so equal models
            // produce equal hashes.
            return HashUtilities.CombineHashCodes(
                _hasObjectChanged.GetHashCode(),
                _mandatorId.GetHashCode(),
                _title?.GetHashCode() ?? 0,
                _titleForLearners?.GetHashCode() ?? 0,
                _description?.GetHashCode() ?? 0,
                _modifiedData?.GetHashCode() ?? 0,
                _version.GetHashCode(),
                (int)_type);
        }
    }
}
