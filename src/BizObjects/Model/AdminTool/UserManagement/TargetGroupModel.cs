/*
 * Edits a versioned target group: its title texts, mail and start page flags, authorization, and
 * the users allowed to manage it. Loading reads the group by its versioning Guid and optional
 * version, fills the properties and audit data, then fetches organisation unit permissions and
 * manager ids. Saving does nothing unless a change was flagged. Otherwise a versioning coordinator
 * commits a version, a new group takes its numeric Id from it, and the manager links in the
 * database are brought in line with AuthorizedUsersIds. Most setters flag a change only when the
 * value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Versioning;
using Veldabex.BizObjects.Versioning.TargetGroups;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool;

namespace Veldabex.BizObjects.Model.AdminTool.UserManagement
{
    using System.Runtime.InteropServices;

    [Serializable]
    [ComVisible(true)]
    public class TargetGroupModel : AbstractModelBase<int>, ITitledModel, Authorization.IAuthorized
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TargetGroupModel));

        /// <summary>
        /// Guid that identifies the group across versions. Loading and the new-or-existing test on
        /// save both key on it, not on the numeric Id.
        /// </summary>
        private Guid? _versioningId;
        private int? _version;
        private int? _mainVersion;

        private string _title;
        private string _titleForLearners;
        private string _description;
        private bool _shouldSendMailForReQualificationAndReCertificationToUsersInTG;
        private bool _visibleOnStartPage;
        private List<int> _authorizedUsersIds = new List<int>();

        private Authorization.Authorization _authorization;

        private DateTime? _created;
        private string _createdBy;
        private DateTime? _modified;
        private string _modifiedBy;

        /// <summary>
        /// Default rights read from the mandator settings. Only the constructor that takes a
        /// mandator sets them; otherwise they keep their default values.
        /// </summary>
        private Right _orgUnitRightDefaultValue;
        private Right _globalRightDefaultValue;

        public override bool HasChanged => base.HasChanged;

        public Guid? VersioningId
        {
            get { return _versioningId; }
            set
            {
                if (_versioningId != value)
                {
                    ChangeDetected();
                    _versioningId = value;
                }
            }
        }

        [NotViewEquatableAttribute]
        public int? Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    // A new version clears _isInitialized instead of flagging a change, because
                    // Version chooses which stored version loading reads.
                    _isInitialized = false;

                    _version = value;
                }
            }
        }

        [NotViewEquatableAttribute]
        public int? MainVersion
        {
            get { return _mainVersion; }
            set { _mainVersion = value; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    ChangeDetected();

                    _title = value;
                }
            }
        }

        [NotViewEquatableAttribute]
        public string ModelTitle => Title;

        public string TitleForLearners
        {
            get { return _titleForLearners; }
            set
            {
                if (_titleForLearners != value)
                {
                    ChangeDetected();

                    _titleForLearners = value;
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    ChangeDetected();

                    _description = value;
                }
            }
        }

        public bool ShouldSendMailForReQualificationAndReCertificationToUsersInTG
        {
            get { return _shouldSendMailForReQualificationAndReCertificationToUsersInTG; }
            set
            {
                if (_shouldSendMailForReQualificationAndReCertificationToUsersInTG != value)
                {
                    ChangeDetected();

                    _shouldSendMailForReQualificationAndReCertificationToUsersInTG = value;
                }
            }
        }

        public bool VisibleOnStartPage
        {
            get { return _visibleOnStartPage; }
            set
            {
                if (_visibleOnStartPage != value)
                {
                    ChangeDetected();

                    _visibleOnStartPage = value;
                }
            }
        }

        public List<int> AuthorizedUsersIds
        {
            get => _authorizedUsersIds;

            set
            {
                // Compares list references, so editing the current list in place flags nothing,
                // while assigning a new list does. Saving reads the list either way.
                if (_authorizedUsersIds != value)
                {
                    ChangeDetected();

                    _authorizedUsersIds = value;
                }
            }
        }

        public TargetGroupModel()
        {
        }

        public TargetGroupModel(Mandator mandator)
        {
            _orgUnitRightDefaultValue = mandator.VeldabexSettings.AdminTool.DefaultValues.TargetGroupsAuthorization.GetOrgUnitValue();
            _globalRightDefaultValue = mandator.VeldabexSettings.AdminTool.DefaultValues.TargetGroupsAuthorization.GetGlobalValue();
        }

        public Authorization.Authorization Authorization
        {
            get
            {
                // Created on first access, so the getter never returns null. The setter ignores
                // null.
                if (_authorization == null)
                {
                    _authorization = new Authorization.Authorization();
                }

                return _authorization;
            }

            set
            {
                if (value != null)
                {
                    var originalModel = _originalModel as TargetGroupModel;
                    // A change is flagged only when an original model exists and the view comparer
                    // finds the new authorization different from it.
                    if (originalModel != null && !AuthorizationComparer.ViewComparer.Equals(originalModel.Authorization, value))
                    {
                        ChangeDetected();
                    }

                    _authorization = value;
                }
            }
        }

        [NotViewEquatableAttribute]
        public ModifiedData ModifiedData
        {
            get
            {
                // Rebuilt on each call from the audit fields that loading fills.
                var modifiedData = ModifiedData.EmptyData;
                modifiedData.Created = _created;
                modifiedData.CreatedBy = _createdBy;
                modifiedData.Modified = _modified;
                modifiedData.ModifiedBy = _modifiedBy;

                return modifiedData;
            }
        }

        public Right OrgUnitRightDefaultValue => _orgUnitRightDefaultValue;

        public Right GlobalRightDefaultValue => _globalRightDefaultValue;

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (!VersioningId.HasValue)
            {
                Log.Warn("LoadDataFromDatabase() called when ID is null");
                return;
            }

            var boTargetGroup = new BOTargetGroup();
            var targetGroup = boTargetGroup.GetTargetGroup(VersioningId.Value, currentUser, Version);

            if (targetGroup == null)
            {
                Log.WarnFormat("Failed to retrieve Target Group for ID: '{0}' when calling LoadFromDatabase.", VersioningId.Value);
                return;
            }

            // These values go through the public setters, unlike the audit fields below, which are
            // set directly.
            Id = targetGroup.Id;
            Title = targetGroup.Title;
            TitleForLearners = targetGroup.TitleForLearnersAdmin;
            Description = targetGroup.Description;
            ShouldSendMailForReQualificationAndReCertificationToUsersInTG = targetGroup.NoTestExpirationAlert;
            VisibleOnStartPage = targetGroup.VisibleOnStartPage;
            VersioningId = targetGroup.VersioningId;
            // If the loaded version differs from the requested one, this setter clears
            // _isInitialized again.
            Version = targetGroup.Version;
            MainVersion = targetGroup.MainVersion;
            Authorization.OwnerId = targetGroup.OwnerId;
            Authorization.Global = targetGroup.RightGlobal;

            _created = targetGroup.Created;
            _createdBy = targetGroup.CreatedBy;
            _modified = targetGroup.Modified;
            _modifiedBy = targetGroup.ModifiedBy;

            // When a creation or modification date exists but no user name, the current user's
            // anonymised name is shown in its place.
            if (currentUser != null && _created.HasValue && string.IsNullOrEmpty(_createdBy))
            {
                _createdBy = currentUser.AnonymisedUserName();
            }

            if (currentUser != null && _modified.HasValue && string.IsNullOrEmpty(_modifiedBy))
            {
                _modifiedBy = currentUser.AnonymisedUserName();
            }

            // Permissions are read for MainVersion and assigned only on success. A failure leaves
            // the authorization without them.
            BOTargetGroup.GetAssignedOrganisationUnitsPermissions(Id.Value, currentUser.MandantId, MainVersion)
                .OnSuccess(permissions => Authorization.OrganisationUnitsPermissions = permissions);

            // Written to the field, not the property, so loading the managers flags no change.
            _authorizedUsersIds = BOTargetGroup.GetTargetGroupManagersList(Id.Value).Select(m => m.Id).ToList();
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Without a flagged change nothing is written, not even the manager links.
            if (!HasChanged)
            {
                return;
            }

            var isNew = !VersioningId.HasValue;
            if (isNew)
            {
                // A new group gets its versioning Guid here, before the version is saved.
                VersioningId = Guid.NewGuid();
            }

            var versioningManager = new TargetGroupVersioningCoordinator(new BOTargetGroup(), new VersionCommitManager(new DbVersionData()));

            var isVersionSaved = false;

            var originalModel = _originalModel as TargetGroupModel;
            // The coordinator compares the original with this model, and its Value says whether a
            // version was saved. Only then is the create or edit action logged.
            isVersionSaved |= versioningManager.SaveVersion(originalModel, this, currentUser.Mandator.Id, currentUser.UserId).Value;
            if (isVersionSaved)
            {
                LogSaveAction(isNew, currentUser);
            }

            if (isNew)
            {
                // A new group's numeric Id is known only after saving, and it comes from the
                // coordinator's GeneratedId.
                Id = versioningManager.GeneratedId.Value;
            }

            AddOrRemoveUsersFromTG(Id.Value, currentUser);
        }

        /// <summary>
        /// Syncs manager links by difference. Example: the database has users 1 and 2 and
        /// AuthorizedUsersIds holds 2 and 3, so 2 is left alone, 3 is added and 1 is removed.
        /// </summary>
        private void AddOrRemoveUsersFromTG(int targetGroupId, AppUser currentUser)
        {
            var existingManagersFromDb = BOTargetGroup.GetTargetGroupManagers(targetGroupId);

            var existingUsers = new List<int>();

            foreach (System.Data.DataRow row in existingManagersFromDb.Rows)
            {
                existingUsers.Add((int)row["user_id"]);
            }

            foreach (var userId in AuthorizedUsersIds)
            {
                // Matched users are struck from existingUsers, so the ids left afterwards are the
                // links to delete.
                if (existingUsers.Contains(userId))
                {
                    existingUsers.Remove(userId);
                }
                else
                {
                    BOTargetGroup.ApplyAuthorizedUserToTargetGroup(userId, targetGroupId, false);
                }
            }

            foreach (var usersToRemove in existingUsers)
            {
                BOTargetGroup.RemoveAuthorizedUserFromTargetGroup(usersToRemove, targetGroupId);
            }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
        {
            var validationResults = new List<ValidationResult>();

            ValidateTitleUniqueness(currentUser, validationResults);

            return validationResults;
        }

        private void LogSaveAction(bool isCreate, AppUser currentUser)
        {
            var action = isCreate ? EnumAction.ActNewTargetGroup : EnumAction.ActEditTargetGroup;
            // The log text is the mandator name and the title joined by a slash, for example
            // "M/T". Guid.Empty is passed as the object id.
            currentUser.LogAction(action, currentUser.Mandator.Name + "/" + Title, 0, Guid.Empty);
        }

        private void ValidateTitleUniqueness(AppUser currentUser, List<ValidationResult> results)
        {
            // An unsaved group passes 0 as its id. Any count above zero adds a single
            // duplicate-name warning.
            var currentId = Id ?? 0;
            var titleCount = BOTargetGroup.GetTargetGroupCount4Name(currentUser.Mandator.Id, currentId, Title);
            if (titleCount > 0)
            {
                results.Add(new ValidationResult(currentUser.ResourceString("AdminTool.General.Label.DuplicateNamesWarning.TargetGroup")));
            }
        }
    }
}
