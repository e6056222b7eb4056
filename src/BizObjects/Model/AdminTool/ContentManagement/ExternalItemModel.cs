/*
 * Adds the fields of an external item to the shared item model: start and end dates, learning
 * target, organizer, course units, location and category. Every setter tracks changes. Loading
 * fills these fields from BOExternalItems, then lets the base model load the common item data, and
 * finally loads the annotations. Saving gives a new item a Guid, writes the annotations, the
 * versioned item and the excluded rating categories, and logs one create or edit action if any of
 * them reported a change. Validation requires both dates once an education time is set, and a
 * separate check requires a category.
 */
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Versioning;
using Veldabex.BizObjects.Versioning.ExternalItems;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System.Runtime.InteropServices;

    [Serializable]
    [ComVisible(true)]
    public class ExternalItemModel : ItemModel
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ExternalItemModel));

        private DateTime? _startDate;
        private DateTime? _endDate;
        private string _learningTarget;
        private string _organizer;
        private string _courseUnits;
        private string _location;
        private Guid? _externalItemCategoryId;

        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                // Flags a change when a date is set that differs from the current one, or when a
                // set date is cleared. Example: null over null, or the same date set twice, leaves
                // the model unchanged.
                if ((value.HasValue && value.Equals(_startDate) == false) || (!value.HasValue && _startDate.HasValue))
                {
                    _startDate = value;
                    ChangeDetected();
                }
            }
        }

        public DateTime? EndDate
        {
            get => _endDate;
            set
            {
                if ((value.HasValue && value.Equals(_endDate) == false) || (!value.HasValue && _endDate.HasValue))
                {
                    _endDate = value;
                    ChangeDetected();
                }
            }
        }

        public string LearningTarget
        {
            get => _learningTarget;
            set => _learningTarget = TrackChange(value, _learningTarget);
        }

        public string Organizer
        {
            get => _organizer;
            set => _organizer = TrackChange(value, _organizer);
        }

        public string CourseUnits
        {
            get => _courseUnits;
            set => _courseUnits = TrackChange(value, _courseUnits);
        }

        public string Location
        {
            get => _location;
            set => _location = TrackChange(value, _location);
        }

        public Guid? ExternalItemCategoryId
        {
            get => _externalItemCategoryId;
            set
            {
                // Unlike the date setters, this one calls ChangeDetected before it stores the new
                // value.
                if (_externalItemCategoryId != value)
                {
                    ChangeDetected();
                    _externalItemCategoryId = value;
                }
            }
        }

        /// <summary>
        /// Both constructors set IsExternal, and the second also passes the version to the base
        /// model.
        /// </summary>
        public ExternalItemModel()
        {
            IsExternal = true;
        }

        public ExternalItemModel(int version)
           : base(version)
        {
            IsExternal = true;
        }

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (Id == null)
            {
                Log.Warn($"{nameof(LoadDataFromDatabase)}() called when Id is null");
                return;
            }

            IExternalItemData data = new BOExternalItems();
            var externalItem = data.GetExternalItem(Id.Value, currentUser, Version);
            if (externalItem == null)
            {
                Log.WarnFormat("Failed to retrieve Link for Id '{0}' when calling LoadFromDatabase.", Id.Value);
                return;
            }

            // Assigned to the fields directly rather than through the setters, so loading raises
            // no change flags. The source's Target value becomes LearningTarget.
            _startDate = externalItem.StartDate;
            _endDate = externalItem.EndDate;
            _learningTarget = externalItem.Target;
            _organizer = externalItem.Organizer;
            _courseUnits = externalItem.CourseUnits;
            _location = externalItem.Location;
            _externalItemCategoryId = externalItem.ExternalItemCategoryId;

            base.LoadDataFromDatabase(currentUser);

            LoadAnnotations(currentUser);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            if (currentUser == null)
                throw new ArgumentNullException("currentUser");

            string actionTextTemplate = "External item '{0}' updated.";
            EnumAction actionType = EnumAction.ActEditLink;

            // A missing Id means a new item. It gets a fresh Guid here, and the log text and
            // action switch to the create variant.
            if (Id == null)
            {
                actionTextTemplate = "External item '{0}' created.";
                actionType = EnumAction.ActNewLink;
                Id = Guid.NewGuid();
            }

            // The non-short-circuit |= runs all three saves even after one of them reports a
            // change. The action is logged once if any of them did.
            var modified = SaveAnnotations(currentUser);
            modified |= SaveExternalItem(currentUser);
            modified |= SaveExcludedRatingCategories();

            if (modified)
            {
                currentUser.LogAction(actionType, string.Format(actionTextTemplate, Title), 0, Id);
            }
        }

        private bool SaveExternalItem(AppUser currentUser)
        {
            var originalModel = _originalModel as ExternalItemModel;
            // The coordinator compares the loaded original with this model and commits a version.
            // A failed result throws; otherwise the returned flag says whether a new version was
            // committed.
            var externalItemsVersioningCoordinator = new ExternalItemsVersioningCoordinator(new BOExternalItems(), ItemData, new DbAuthorizationData(), new VersionCommitManager(new DbVersionData()));
            var isNewVersionCommitted = externalItemsVersioningCoordinator.SaveVersion(originalModel, this, currentUser.Mandator.Id, currentUser.UserId);
            if(isNewVersionCommitted.Failure)
            {
                throw new Exception("Error saving the version details for ExternalItemModel");
            }

            return isNewVersionCommitted.Value;
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
        {

            // A positive education time requires both dates. If either is missing, only that one
            // error is returned and the base checks are skipped.
            if (EducationTime > 0)
            {
                if (StartDate is null || EndDate is null)
                {
                    return new List<ValidationResult>() { InvalidResult("AdminTool.AdminExternalItem.DateRange.InvalidSelection", "AdminTool.General.Caption.EducationTime", currentUser) };
                }
            }

            return base.Validate(validationContext, currentUser);
        }

        public IEnumerable<ValidationResult> ValidateExternalItemCategoryMandatory(AppUser currentUser)
        {
            // Yields one error when the category is null or Guid.Empty. Being an iterator, it runs
            // only when its result is enumerated.
            if (ExternalItemCategoryId.Equals(Guid.Empty) || ExternalItemCategoryId is null)
            {
                yield return InvalidResult("AdminTool.AdminExternalItem.ExternalItemCategory.Mandatory", "AdminTool.AdminExternalItem.Caption.ExternalItemCategory", currentUser);
            }
        }
    }
}
