/*
 * Holds the editable state of one learning item in the admin tool and moves it between the screen
 * and the database. Almost every setter calls ChangeDetected only when the new value differs, so
 * both loading and editing feed the base class change flag, and HasChanged adds an authorization
 * comparison against _originalModel. LoadDataFromDatabase reads the default rights, then the item
 * row through LoadFromDataRow, then side tables such as catalog availability, contact, rating
 * exclusions and assignments. Validate builds on SimpleValidate, which runs ValidateTitlesAndTag
 * and the credit point span check. SaveDataToDatabase writes the item row first, because every
 * later step needs its Id, and then diffs each side table against _originalModel or the
 * Original*Assignments dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.ComponentModel.DataAnnotations;
using System.CodeDom;
using System.Collections;

using WELRODOR.Utils;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using static Veldabex.BizObjects.BOContacts;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Model;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Authorization;
using Veldabex.Core;
using Veldabex.BizObjects.Mapper.DTO;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    /// <summary>
    /// Model class for Item.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ItemModel : AnnotationsModelBase, ITitledModel, IVersionedModel, IImagedModel, IEduCatalog, IModelWithContact, IAuthorized
    {
        #region AnnotationsModelBase Table implementation

        /// <summary>
        /// Builds a new BOItems on every read, so it holds no state between calls; the methods
        /// below call BOItems statics directly instead.
        /// </summary>
        protected IItemData ItemData { get { return new BOItems(); } }

        #endregion

        #region property declarations

        /// <summary>
        /// Plain auto-property with no change tracking. LoadDataFromDatabase reads it before the
        /// item row is loaded to pick the default rights, so for a new item the caller must set it
        /// first. It also drives SupportsStatusDeletion, the exam begin date flag for new module
        /// links and the resource key used in assignment log messages.
        /// </summary>
        public ItemType ItemType { get; set; }

        [NotViewEquatable]
        public bool IsExternal { get; set; }

        [NotViewEquatable]
        public int? LanguageId { get { return _languageId; } set { if (_languageId != value) { ChangeDetected(); _languageId = value; } } }

        public int? LearningTypeId { get { return _learningTypeId; } set { if (_learningTypeId != value) { ChangeDetected(); _learningTypeId = value; } } }

        public string LearningContent { get { return _learningContent; } set { if (_learningContent != value) { ChangeDetected(); _learningContent = value; } } }

        public Guid? CertificateId { get { return _certificateId; } set { if (_certificateId != value) { ChangeDetected(); _certificateId = value; } } }

        [NotViewEquatable]
        public bool ItemTypeIsExpirable { get { return _itemTypeIsExpirable; } set { if (_itemTypeIsExpirable != value) { ChangeDetected(); _itemTypeIsExpirable = value; } } }

        [NotViewEquatable]
        public bool IsAvailableForLearners { get { return _isAvailableForLearners; } set { if (_isAvailableForLearners != value) { ChangeDetected(); _isAvailableForLearners = value; } } }

        public bool IsVisibleInEducationCard { get { return _isVisibleInEducationCard; } set { if (_isVisibleInEducationCard != value) { ChangeDetected(); _isVisibleInEducationCard = value; } } }
        /// <summary>
        /// Read null-safely in LoadFromDataRow: a DBNull column loads as false instead of throwing.
        /// </summary>
        public bool HasEducationTimePrecondition { get { return _hasEducationTimePrecondition; } set { if (_hasEducationTimePrecondition != value) { ChangeDetected(); _hasEducationTimePrecondition = value; } } }

        /// <summary>
        /// The reminder template ids stay null when their row columns hold DBNull, because they are
        /// read with an "as Guid?" conversion.
        /// </summary>
        public Guid? FirstReminderVariantTemplateId { get { return _firstReminderVariantTemplateId; } set { if (_firstReminderVariantTemplateId != value) { ChangeDetected(); _firstReminderVariantTemplateId = value; } } }

        public Guid? SecondReminderVariantTemplateId { get { return _secondReminderVariantTemplateId; } set { if (_secondReminderVariantTemplateId != value) { ChangeDetected(); _secondReminderVariantTemplateId = value; } } }

        public Guid? ExpirationReminderVariantTemplateId { get { return _expirationReminderVariantTemplateId; } set { if (_expirationReminderVariantTemplateId != value) { ChangeDetected(); _expirationReminderVariantTemplateId = value; } } }

        public Guid? BeginReminderVariantTemplateId { get { return _beginReminderVariantTemplateId; } set { if (_beginReminderVariantTemplateId != value) { ChangeDetected(); _beginReminderVariantTemplateId = value; } } }

        public CertificationType CertificationType { get { return _certificationType; } set { if (value != _certificationType) { ChangeDetected(); _certificationType = value; } } }
        /// <summary>
        /// Both sides are widened to int? before comparing, so two nulls count as equal while null
        /// against 0 counts as a change.
        /// </summary>
        public byte? CertYearlyInterval { get { return _certYearlyStartInterval; } set { if ((int?)value != (int?)_certYearlyStartInterval) { ChangeDetected(); _certYearlyStartInterval = value; } } }
        public short? CertYearlyStartYear { get { return _certYearlyStartYear; } set { if ((int?)value != (int?)_certYearlyStartYear) { ChangeDetected(); _certYearlyStartYear = value; } } }
        public Guid? ManagerFirstReminderNotificationVariantId { get { return _managerFirstReminderNotificationVariant_id; } set { if (value != _managerFirstReminderNotificationVariant_id) { ChangeDetected(); _managerFirstReminderNotificationVariant_id = value; } } }
        /// <summary>
        /// Nullable enum, so an unset recipient choice loaded from a DB null stays distinct from
        /// every enum member.
        /// </summary>
        public ManagerReCertNotificationRecipient? ManagerFirstReminderNotificationRecipients { get { return _managerFirstReminderNotificationRecipients; } set { if (value != _managerFirstReminderNotificationRecipients) { ChangeDetected(); _managerFirstReminderNotificationRecipients = value; } } }
        public Guid? ManagerSecondReminderNotificationVariantId { get { return _managerSecondReminderNotificationVariant_id; } set { if (value != _managerSecondReminderNotificationVariant_id) { ChangeDetected(); _managerSecondReminderNotificationVariant_id = value; } } }
        public ManagerReCertNotificationRecipient? ManagerSecondReminderNotificationRecipients { get { return _managerSecondReminderNotificationRecipients; } set { if (value != _managerSecondReminderNotificationRecipients) { ChangeDetected(); _managerSecondReminderNotificationRecipients = value; } } }

        /// <summary>
        /// Loaded straight into the field in LoadFromDataRow, so loading it never raises
        /// ChangeDetected; a DBNull column gives null.
        /// </summary>
        public string ContentOwner { get { return _contentOwner; } set { if (value != _contentOwner) { ChangeDetected(); _contentOwner = value; } } }

        /// <summary>
        /// The attributes require the title and cap it at 254 characters; ValidateTitlesAndTag
        /// repeats both checks with messages localized for the current user.
        /// </summary>
        [Required]
        [System.ComponentModel.DataAnnotations.MaxLength(254)]
        [System.ComponentModel.DisplayName("AdminTool.General.Caption.Title")]
        public string Title { get { return _title; } set { if (_title != value) { ChangeDetected(); _title = value; } } }

        /// <summary>
        /// Loaded from the titleForLearnersAdmin column and may be null; validation only limits its
        /// length to 254.
        /// </summary>
        public string TitleForLearners { get { return _titleForLearners; } set { if (_titleForLearners != value) { ChangeDetected(); _titleForLearners = value; } } }

        /// <summary>
        /// When not empty, the tag must be unique within the mandator (checked in
        /// ValidateTitlesAndTag); ValidateTagMandatory additionally rejects a blank tag.
        /// </summary>
        public string Tag { get { return _tag; } set { if (_tag != value) { ChangeDetected(); _tag = value; } } }

        public string Tag2 { get { return _tag2; } set { if (_tag2 != value) { ChangeDetected(); _tag2 = value; } } }

        [NotViewEquatable]
        public int? Version {
            get { return _version; }
            set {
                if (_version != value) {
                    // make sure the item is initialized with the correct version data
                    _isInitialized = false;
                    _version = value;
                }
            }
        }

        /// <summary>
        /// Contains the version of the item. If null, the item has not been copied otherwise it contains the version of the original item this version is based on.
        /// </summary>
        [NotViewEquatable]
        public int? MainVersion { get { return _mainVersion; } set { _mainVersion = value; } }

        public string Description { get { return _description; } set { if (_description != value) { ChangeDetected(); _description = value; } } }

        /// <summary>
        /// Virtual so a derived model can replace it. When the mandator feature in Validate is on,
        /// any value above 0 requires a learning type and learning content.
        /// </summary>
        public virtual int EducationTime { get { return _educationTime; } set { if (_educationTime != value) { ChangeDetected(); _educationTime = value; } } }

        public bool CanRescore { get { return _canRescore; } set { if (_canRescore != value) { ChangeDetected(); _canRescore = value; } } }

        [NotViewEquatable]
        public bool CanRescoreAfterExpiration { get { return _canRescoreAfterExpiration; } set { if (_canRescoreAfterExpiration != value) { ChangeDetected(); _canRescoreAfterExpiration = value; } } }

        /// <summary>
        /// StatusOverrideSpanMonths also decides in SaveDataToDatabase whether a FixInterval item
        /// keeps its recertification exclusions: null or 0 clears them.
        /// </summary>
        public int? StatusOverrideInitialSpanMonths { get { return _statusOverrideInitialMonths; } set { if (_statusOverrideInitialMonths != value) { ChangeDetected(); _statusOverrideInitialMonths = value; } } }

        public int? StatusOverrideSpanMonths { get { return _statusOverrideSpanMonths; } set { if (_statusOverrideSpanMonths != value) { ChangeDetected(); _statusOverrideSpanMonths = value; } } }

        public int? StatusOverrideAlertSpanMonths { get { return _statusOverrideAlertSpanMonths; } set { if (_statusOverrideAlertSpanMonths != value) { ChangeDetected(); _statusOverrideAlertSpanMonths = value; } } }

        /// <summary>
        /// Counted in weeks rather than months; LoadFromDataRow reads it from a byte column and
        /// widens it to int?.
        /// </summary>
        public int? StatusOverride2ndAlertSpanWeeks { get { return _statusOverride2ndAlertSpanWeeks; } set { if (_statusOverride2ndAlertSpanWeeks != value) { ChangeDetected(); _statusOverride2ndAlertSpanWeeks = value; } } }

        public int? RequalificationPeriodType { get { return _requalificationPeriodType; } set { if (_requalificationPeriodType != value) { ChangeDetected(); _requalificationPeriodType = value; } } }
        /// <summary>
        /// Loaded from the newCreditPointsSpanMonths column.
        /// </summary>
        public int? RequalificationSpanMonths { get { return _requalificationSpanMonths; } set { if (_requalificationSpanMonths != value) { ChangeDetected(); _requalificationSpanMonths = value; } } }
        /// <summary>
        /// The setter compares list references, so editing the list in place does not call
        /// ChangeDetected; SaveDataToDatabase compares it with the original model's list by content
        /// anyway.
        /// </summary>
        public List<int> RecertificationExcludedTargetGroups { get { return _recertificationExcludedTargetGroups; } set { if (_recertificationExcludedTargetGroups != value) { ChangeDetected(); _recertificationExcludedTargetGroups = value; } } }

        /// <summary>
        /// The audit values below are read-only here: only LoadFromDataRow fills them, plus the
        /// user name fallbacks in LoadDataFromDatabase, and ModifiedData combines them for display.
        /// </summary>
        [NotViewEquatable]
        public DateTime? Created => _created;
        [NotViewEquatable]
        public string CreatedBy => _createdBy;
        [NotViewEquatable]
        public int? CreatedByUserId => _createdByUserId;

        [NotViewEquatable]
        public DateTime VersionCreated => _versionCreated;
        [NotViewEquatable]
        public int? VersionCreatedByUserid => _versionCreatedByUserId;
        [NotViewEquatable]
        public string VersionCreatedBy => _versionCreatedBy;

        /// <summary>
        /// DetectChangeAndSet gives the same compare-then-flag behaviour, using
        /// EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public bool IsLinkGenerated { get { return _isLinkGenerated; } set { DetectChangeAndSet(ref _isLinkGenerated, value); } }

        public bool IsInfoLinkGenerated { get { return _isInfoLinkGenerated; } set { DetectChangeAndSet(ref _isInfoLinkGenerated, value); } }

        public Guid? ImageFileId { get { return _imageFileId; } set { if (_imageFileId != value) { ChangeDetected(); _imageFileId = value; } } }

        [NotViewEquatable]
        public string ModelTitle => Title;


        ///////////////////////// IEduCatalog properties /////////////////////////
        public string TrainerInfo { get { return _trainerInfo; } set { if (_trainerInfo != value) { ChangeDetected(); _trainerInfo = value; } } }
        public bool IsRateable { get { return _isRateable; } set { if (_isRateable != value) { ChangeDetected(); _isRateable = value; } } }
        public bool ShowRatingFromOthers { get { return _showRatingFromOthers; } set { if (_showRatingFromOthers != value) { ChangeDetected(); _showRatingFromOthers = value; } } }
        /// <summary>
        /// Unlike the tracked properties, this setter and the two collection setters below assign
        /// without calling ChangeDetected, so replacing these collections does not set the change
        /// flag.
        /// </summary>
        public List<Guid> ExcludedRatingCategories { get => _excludedRatingCategories; set => _excludedRatingCategories = value; }
        [NotViewEquatable]
        public bool? RatingReminderChecked { get; set; }

        /// <summary>
        /// Loaded only for rateable items; SaveDataToDatabase writes null as 0 into the DTO.
        /// </summary>
        public int? RatingReminderWeeks { get => _ratingReminderWeeks; set => DetectChangeAndSet(ref _ratingReminderWeeks, value); }

        /// <summary>
        /// Change tracking here goes through the base TrackChange, which receives the new and old
        /// value and returns what is stored.
        /// </summary>
        public bool IsAvailableForEduCatalog { get => _isAvailableForEduCatalog; set => _isAvailableForEduCatalog = TrackChange(value, _isAvailableForEduCatalog); }
        public bool IsRestrictedByTargetGroup { get => _isRestrictedByTargetGroup; set => _isRestrictedByTargetGroup = TrackChange(value, _isRestrictedByTargetGroup); }
        /// <summary>
        /// Keys are target group ids and only the keys are saved.
        /// SaveEduCatalogAvailableForTargetGroupsAndOrgUnits empties this and
        /// SelectedOUsForEduCatalog when IsRestrictedByTargetGroup is false.
        /// </summary>
        public Dictionary<int, string> SelectedTargetGroups { get => _selectedTargetGroups; set => _selectedTargetGroups = value; }
        public List<Guid> SelectedOUsForEduCatalog { get => _selectedOUsForEduCatalog; set => _selectedOUsForEduCatalog = value; }

        public decimal? Costs { get { return _costs; } set { if (_costs != value) { ChangeDetected(); _costs = value; } } }
        public string CancellationPolicy { get { return _cancellationPolicy; } set { _cancellationPolicy = TrackChange(value, _cancellationPolicy); } }
        public string Requirements { get { return _requirements; } set { _requirements = TrackChange(value, _requirements); } }

        [NotViewEquatable]
        public Guid? ContactId { get { return _contactInformation.Id; } set { if (_contactInformation.Id != value) { ChangeDetected(); _contactInformation.Id = value; } } }
        /// <summary>
        /// DetectChangeAndSet compares Contact with its default equality, while SaveContactInfo
        /// compares contents with ContactComparer.DataComparer.
        /// </summary>
        public Contact ContactInformation { get { return _contactInformation; } set { DetectChangeAndSet(ref _contactInformation, value); } }
        public bool IsPermissionRequired { get { return _isPermissionRequired; } set { _isPermissionRequired = TrackChange(value, _isPermissionRequired); } }
        public int? MaximumParticipants { get { return _maximumParticipants; } set { if (_maximumParticipants != value) { ChangeDetected(); _maximumParticipants = value; } } }
        #region Eduplanner properties
        [NotViewEquatable]
        public bool SupportsStatusDeletion => IsExternal || BOStatusMaintenance.ItemTypesSupportingStatusDeletion.Contains(ItemType);
        /// <summary>
        /// Loaded from deleteAfterYears and stays null when the row holds no value.
        /// </summary>
        public int? DeleteAfterYears { get { return _deleteAfterYears; } set { if (_deleteAfterYears != value) { ChangeDetected(); _deleteAfterYears = value; } } }
        #endregion

        /// <summary>
        /// Loaded only when the row's table has an infoUrl column; otherwise it stays null.
        /// </summary>
        public string InfoUrl
        {
            get
            {
                return _infoUrl;
            }
            set
            {
                _infoUrl = TrackChange(value, _infoUrl);
            }
        }

        /// <summary>
        /// A field change reported by the base class wins. Otherwise authorization edits, which do
        /// not go through ChangeDetected, are found by comparing with the original model's
        /// Authorization through AuthorizationComparer.ViewComparer.
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                if (base.HasChanged)
                {
                    return base.HasChanged;
                }
                // This assumes _originalModel holds an ItemModel by the time HasChanged is read.
                ItemModel originalModel = _originalModel as ItemModel;
                return !AuthorizationComparer.ViewComparer.Equals(originalModel.Authorization, Authorization);
            }
        }
        #endregion

        #region attributes

        private int? _languageId;
        private int? _learningTypeId;
        private string _learningContent;
        private Guid? _certificateId;
        private bool _hasEducationTimePrecondition;
        private Guid? _firstReminderVariantTemplateId;
        private Guid? _secondReminderVariantTemplateId;
        private Guid? _expirationReminderVariantTemplateId;
        private Guid? _beginReminderVariantTemplateId;
        private CertificationType _certificationType;
        private byte? _certYearlyStartInterval;
        private short? _certYearlyStartYear;
        private Guid? _managerFirstReminderNotificationVariant_id;
        private ManagerReCertNotificationRecipient? _managerFirstReminderNotificationRecipients;
        private Guid? _managerSecondReminderNotificationVariant_id;
        private ManagerReCertNotificationRecipient? _managerSecondReminderNotificationRecipients;
        private string _contentOwner;
        private string _title;
        private string _titleForLearners;
        private string _tag;
        private string _tag2;
        private int? _version;
        private int? _mainVersion;
        private string _description;
        private int _educationTime;
        private bool _canRescore;
        private bool _canRescoreAfterExpiration;
        private int? _statusOverrideInitialMonths;
        private int? _statusOverrideSpanMonths;
        private int? _statusOverrideAlertSpanMonths;
        private int? _statusOverride2ndAlertSpanWeeks;
        private int? _requalificationPeriodType;
        private int? _requalificationSpanMonths;
        private bool _isLinkGenerated;
        private bool _isInfoLinkGenerated;
        private Guid? _imageFileId;
        private bool _isRateable;
        private bool _showRatingFromOthers;
        private int? _ratingReminderWeeks;
        private bool _isAvailableForEduCatalog;
        private bool _isRestrictedByTargetGroup;
        private decimal? _costs;
        private string _cancellationPolicy;
        private string _requirements;
        private bool _isPermissionRequired;
        private int? _maximumParticipants;
        private int? _deleteAfterYears;
        private string _infoUrl;
        /// <summary>
        /// Created lazily by the Authorization getter when still null.
        /// </summary>
        private BizObjects.Authorization.Authorization _authorization;
        /// <summary>
        /// The two default rights come from settings for the ItemType on every load and are not
        /// stored with the item row.
        /// </summary>
        private Right _orgUnitRightDefaultValue;
        private Right _globalRightDefaultValue;

        /// <summary>
        /// These three flags start as true for a new item; LoadFromDataRow overwrites them from the
        /// row.
        /// </summary>
        private bool _itemTypeIsExpirable = true;
        private bool _isAvailableForLearners = true;
        private bool _isVisibleInEducationCard = true;
        private List<int> _recertificationExcludedTargetGroups = new List<int>();

        protected DateTime? _created;
        protected string _createdBy;
        /// <summary>
        /// A new model reports creator user id 0 rather than null until a row is loaded.
        /// </summary>
        protected int? _createdByUserId = 0;

        protected DateTime _versionCreated;
        protected int? _versionCreatedByUserId = null;
        protected string _versionCreatedBy;

        private string _trainerInfo = string.Empty;
        private List<Guid> _excludedRatingCategories = new List<Guid>();
        private Dictionary<int, string> _selectedTargetGroups = new Dictionary<int, string>();
        private List<Guid> _selectedOUsForEduCatalog = new List<Guid>();

        // contact information
        private Contact _contactInformation = new Contact();

        #region module and module item information
        // module item assignment
        private Dictionary<Guid, string> _OriginalModuleAssignments = new Dictionary<Guid, string>();
        /// <summary>
        /// Current module links, keyed by module id with the module title as value;
        /// SaveModuleAssignments diffs these keys against _OriginalModuleAssignments.
        /// </summary>
        private Dictionary<Guid, string> _moduleAssignments = new Dictionary<Guid, string>();
        #endregion

        #region qualification assignments
        private Dictionary<Guid, string> _OriginalQualificationAssignments = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> _qualificationAssignments = new Dictionary<Guid, string>();

        [NotViewEquatable]
        public Dictionary<Guid, string> OriginalQualificationAssignments { get => _OriginalQualificationAssignments; set => DetectChangeAndSet(ref _OriginalQualificationAssignments, value); }
        public Dictionary<Guid, string> QualificationAssignments { get => _qualificationAssignments; set => DetectChangeAndSet(ref _qualificationAssignments, value); }
        #endregion

        #region topic area assignments
        private Dictionary<Guid, string> _OriginalTopicAreaAssignments = new Dictionary<Guid, string>();
        /// <summary>
        /// Topic area links keyed by topic area id; SaveTopicAreaAssignments diffs the current keys
        /// against the original ones.
        /// </summary>
        private Dictionary<Guid, string> _topicAreaAssignments = new Dictionary<Guid, string>();

        [NotViewEquatable]
        public Dictionary<Guid, string> OriginalTopicAreaAssignments { get => _OriginalTopicAreaAssignments; set => DetectChangeAndSet(ref _OriginalTopicAreaAssignments, value); }
        public Dictionary<Guid, string> TopicAreaAssignments { get => _topicAreaAssignments; set => DetectChangeAndSet(ref _topicAreaAssignments, value); }
        #endregion

        #endregion

        #region ctor

        /// <summary>
        /// Id and Version stay null, so LoadDataFromDatabase only reads the default rights for such
        /// a model.
        /// </summary>
        public ItemModel()
        {
        }

        /// <summary>
        /// Membership Authorization access
        /// </summary>
        public BizObjects.Authorization.Authorization Authorization
        {
            get
            {
                // Lazily creates an Authorization(false) when the field is null, so HasChanged,
                // LoadFromDataRow and the save path never see a null authorization.
                if (_authorization == null)
                {
                    // authorization may not always be initialized to null by framework so we need to re initialize it here also
                    _authorization = new BizObjects.Authorization.Authorization(false);
                }
                return _authorization;
            }
            set
            {
                // Assigning null is ignored and keeps the current authorization.
                if (value != null)
                {
                    _authorization = value;
                }
            }
        }

        [NotViewEquatable]
        public ModifiedData ModifiedData
        {
            get
            {
                // Starts from ModifiedData.EmptyData and copies the creation data. Modified fields
                // are filled only when the version creator has a positive user id and a non-empty
                // name; a version created by user 0, or with no creator name, leaves them as
                // EmptyData had them.
                ModifiedData modifiedData = ModifiedData.EmptyData;
                modifiedData.Created = _created;
                modifiedData.CreatedBy = this.CreatedBy;
                if (_versionCreatedByUserId.HasValue && _versionCreatedByUserId.Value > 0 && !string.IsNullOrEmpty(this.VersionCreatedBy))
                {
                    modifiedData.Modified = this.VersionCreated;
                    modifiedData.ModifiedBy = this.VersionCreatedBy;
                }
                return modifiedData;
            }
        }

        /// <summary>
        /// This field is not stored directly in the database.
        /// Users can change the selected right on the UI.
        /// </summary>
        [NotViewEquatable]
        public Right OrgUnitRightDefaultValue { get { return _orgUnitRightDefaultValue; } set { if (_orgUnitRightDefaultValue != value) { ChangeDetected(); _orgUnitRightDefaultValue = value; } } }

        /// <summary>
        /// This field is not stored directly in the database.
        /// Users can change the selected right on the UI.
        /// </summary>
        [NotViewEquatable]
        public Right GlobalRightDefaultValue { get { return _globalRightDefaultValue; } set { if (_globalRightDefaultValue != value) { ChangeDetected(); _globalRightDefaultValue = value; } } }

        /// <summary>
        /// Sets the version field directly, so neither ChangeDetected nor the _isInitialized reset
        /// in the Version setter runs.
        /// </summary>
        public ItemModel(int version) : this()
        {
            _version = version;
        }

        protected ValidationResult InvalidResult(string errorMessageResourceKey, string controlNameResourceKey, AppUser currentUser)
        {
            // Both the message and the member name are localized for the current user; the member
            // name list holds the localized caption of the control, not a property name.
            return new ValidationResult(currentUser.ResourceString(errorMessageResourceKey), new string[] { currentUser.ResourceString(controlNameResourceKey) });
        }
        #endregion

        #region override base

        /// <summary>
        /// Validation for Title and Tag
        /// </summary>
        public IEnumerable<ValidationResult> ValidateTitlesAndTag(AppUser currentUser)
        {
            // An empty title reports only the empty message, and the length check runs only for
            // non-empty titles, so a 300 character title yields just the too-long message.
            if (string.IsNullOrEmpty(Title))
            {
                yield return InvalidResult("AdminTool.General.Error.TitleNotEmptyMessage", "AdminTool.General.Caption.Title", currentUser);
            }
            else if (Title.Length > 254)
            {
                yield return InvalidResult("AdminTool.General.Error.Title.TooLong", "AdminTool.General.Caption.Title", currentUser);
            }
            if (!string.IsNullOrEmpty(TitleForLearners) && TitleForLearners.Length > 254)
            {
                yield return InvalidResult("AdminTool.General.Error.Title.TooLong", "ThemaImportTitleForLearners", currentUser);
            }
            // A new item without an Id is checked with Guid.Empty as its id. Because this method
            // is an iterator, the uniqueness query runs only when, and each time, the results are
            // enumerated.
            if (!string.IsNullOrEmpty(Tag) && !BOItems.IsUniqueItemTag(Tag, Id ?? Guid.Empty, currentUser.Mandator.Id))
            {
                yield return InvalidResult("AdminTool.General.Message.UniqueTag", "AdminTool.General.Caption.Tag", currentUser);
            }
        }

        /// <summary>
        /// Validation which returns a Tag error in case the tag is empty
        /// </summary>
        /// <param name="currentUser">The currently logged in user</param>
        /// <returns>An enumeration of validation errors</returns>
        public IEnumerable<ValidationResult> ValidateTagMandatory(AppUser currentUser)
        {
            // Whitespace-only tags fail here, while ValidateTitlesAndTag skips empty tags
            // entirely.
            if (string.IsNullOrWhiteSpace(Tag))
            {
                yield return InvalidResult("AdminTool.General.Error.Tag", "AdminTool.General.Caption.Tag", currentUser);
            }
        }

        /// <summary>
        /// Simple validate,
        /// Validation for Title and Tag
        /// </summary>
        public IEnumerable<ValidationResult> SimpleValidate(ValidationContext validationContext, AppUser currentUser)
        {
            // AddRange enumerates the lazy title and tag checks inside the try, so an exception
            // from the tag query is caught here. The credit point span check runs afterwards;
            // results already added stay when it throws, a ValidationException adds its own result
            // and any other exception becomes a result carrying its message.
            List<ValidationResult> results = new List<ValidationResult>();
            try
            {
                results.AddRange(ValidateTitlesAndTag(currentUser));
                var creditPointManager = new BizObjects.Model.AdminTool.CreditPointSpanManager(currentUser.Mandator);
                creditPointManager.EnsureModelSpanValuesAreValid(this);
            }
            catch (ValidationException exc)
            {
                results.Add(exc.ValidationResult);
            }
            catch (Exception exc)
            {
                results.Add(new ValidationResult(exc.Message));
            }
            return results;
        }

        /// <summary>
        /// Validation for Title and Tag
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
        {
            // Starts from the simple validation results, then adds the feature-specific checks in
            // a separate try block, so a failure there does not drop the earlier results.
            List<ValidationResult> results = new List<ValidationResult>(SimpleValidate(validationContext, currentUser));

            try
            {
                // Only mandators with FeatureCreditPointsUsesGutBeraten require these fields. With
                // EducationTime 30 and neither a learning type nor content, both errors are added;
                // with EducationTime 0 neither is.
                if (currentUser.Mandator.FeatureCreditPointsUsesGutBeraten)
                {
                    if (EducationTime > 0)
                    {
                        if (LearningTypeId == null)
                        {
                            results.Add(InvalidResult("General.Messages.LearningType.InvalidSelection", "AdminTool.General.Caption.LearningType", currentUser));
                        }
                    }
                    if (EducationTime > 0 && string.IsNullOrEmpty(LearningContent))
                    {
                        results.Add(InvalidResult("AdminTool.General.LearningContent.Message.InvalidSelection", "AdminTool.General.Caption.LearningContent", currentUser));
                    }
                }
            }
            catch (ValidationException exc)
            {
                results.Add(exc.ValidationResult);
            }
            catch (Exception exc)
            {
                results.Add(new ValidationResult(exc.Message));
            }
            return results;
        }

        /// <summary>
        /// Loads the item model.
        /// </summary>
        /// <param name="currentUser">the current user.</param>
        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Read in the default rights. The model should get the values for all known item types.
            // Do not depend on the presence of the rights in the db.
            _orgUnitRightDefaultValue = currentUser.VeldabexSettings.AdminTool.DefaultValues.ItemAuthorization.GetOrgUnitValue(ItemType);
            // Both default rights are written to the fields, bypassing ChangeDetected, and before
            // the Id check, so a new item gets them too.
            _globalRightDefaultValue = currentUser.VeldabexSettings.AdminTool.DefaultValues.ItemAuthorization.GetGlobalValue(ItemType);

            // Without an Id nothing else is loaded and the collections keep their initial empty
            // values.
            if (Id != null)
            {
                // The row is fetched for the selected Version, with user id 0 when there is no
                // current user. Loading continues with the side tables whatever LoadFromDataRow
                // returns.
                LoadFromDataRow(BOItems.GetItemData(this.Id.Value, this.Version, currentUser == null ? 0 : currentUser.UserId));

                // When the row has a creation date but no creator name, the current user's
                // anonymised name is shown instead; the same fallback applies to the version
                // creator below.
                if (currentUser != null && _created.HasValue && string.IsNullOrEmpty(this._createdBy))
                {
                    _createdBy = currentUser.AnonymisedUserName();
                }
                if (currentUser != null && _versionCreatedByUserId.HasValue && string.IsNullOrEmpty(this._versionCreatedBy))
                {
                    _versionCreatedBy = currentUser.AnonymisedUserName();
                }


                SelectedTargetGroups = BOItems.GetAvailabilityTargetGroupsForEduCatalog(Id);
                SelectedOUsForEduCatalog = BOItems.GetAvailabilityOrgUnitsForEduCatalog(Id);
                // Permissions are applied only when the returned result succeeds; otherwise the
                // authorization keeps what LoadFromDataRow set.
                BOItems.GetAssignedItemOrganisationUnitsPermissions(Id.Value, Version, currentUser.MandantId)
                    .OnSuccess(permissions => { Authorization.OrganisationUnitsPermissions = permissions; });

                // get contact from additional data
                if (ContactId != null)
                {
                    // A found contact replaces _contactInformation directly, without change
                    // tracking; when it cannot be found the failure is only logged and the contact
                    // object keeps just its Id.
                    var contact = GetContactInfo(ContactId)
                        .OnSuccess(contactInfo =>
                        {
                            // assign value
                            _contactInformation = contactInfo;
                        });

                    // log error if contact can't be found - other operations are ok in this context
                    if(contact.Failure)
                    {
                        log.ErrorFormat("Contact couldn't be loaded for contact ID '{0}'", ContactId);
                    }
                }

                if (IsRateable)
                {
                    // Only rateable items read their excluded rating categories, in the item's own
                    // language.
                    ExcludedRatingCategories = BOItems.GetExcludedRatingCategories(Id, LanguageId);
                }

                if (Version == null)
                {
                    // A null Version is passed as 0 when reading the recertification exclusions.
                    RecertificationExcludedTargetGroups = BOItems.GetRecertificationExcludedTargetGroups(this.Id.Value, 0);
                }
                else
                {
                    RecertificationExcludedTargetGroups = BOItems.GetRecertificationExcludedTargetGroups(this.Id.Value, this.Version.Value);
                }

                #region module and module item initialization
                {
                    // Get the module item assignment for the training
                    OriginalModuleAssignments = DataTableExtensions.AsEnumerable(BOItems.GetAllAssignedModules(Id.Value,
                        currentUser.Mandator)).ToDictionary(row => row.Field<Guid>("id"), row => row.Field<string>("title"));
                    // Current and original now reference the same dictionary, so
                    // SaveModuleAssignments sees differences only after ModuleAssignments is
                    // replaced by a new dictionary rather than edited in place. ToDictionary above
                    // throws if a module id appears twice.
                    ModuleAssignments = OriginalModuleAssignments;
                }
                #endregion

                #region qualification initialization
                {
                    // Get the qualification assignment for the training
                    OriginalQualificationAssignments = DataTableExtensions.AsEnumerable(BOQualifications.SelectByItem(currentUser.Mandator.Id, Id.Value)).
                        ToDictionary(row => row.Field<Guid>("id"), row => row.Field<string>("title"));
                    // Same shared-instance setup as the modules: the qualification diff on save
                    // only sees changes made by replacing QualificationAssignments.
                    QualificationAssignments = OriginalQualificationAssignments;
                }
                #endregion

                #region topic area assignments
                {
                    // Topic area titles are read for the user's language, with the mandator's
                    // default language also passed to the query.
                    OriginalTopicAreaAssignments = DataTableExtensions.AsEnumerable(BOItems.GetItemAssignedTopicAreasForEduCatalog(Id.Value, currentUser.MandantId, currentUser.LanguageId, currentUser.Mandator.DefaultLanguageId)).ToDictionary(row => row.Field<Guid>("id"), row => row.Field<string>("title"));
                    // Same shared-instance setup as the modules, so topic area edits must replace
                    // the dictionary to be saved.
                    TopicAreaAssignments = OriginalTopicAreaAssignments;
                }
                #endregion
            }
        }

        /// <summary>
        /// Loads the model attributes from a data row.
        /// </summary>
        /// <param name="itemData">data row which needs to contain all necessary fields</param>
        public bool LoadFromDataRow(DataRow itemData)
        {
            try
            {
                if (itemData == null)
                {
                    return false;
                }
                // Direct casts need the column to hold exactly that boxed type and no DBNull,
                // otherwise an InvalidCastException ends the load; the "as" reads turn DBNull into
                // null instead.
                ItemType = (ItemType)itemData["itemType_id"];
                LanguageId = itemData["language_id"] as int?;
                // Flag columns stored as bytes count as true only for the value 1.
                IsExternal = (byte)(itemData["isExternal"]) == 1;
                LearningTypeId = itemData["learningType_id"] as int?;
                LearningContent = itemData["learningContent"] as string;
                CertificateId = itemData["certificate_id"] as Guid?;
                ItemTypeIsExpirable = (byte)(itemData["itemTypeIsExpirable"]) == 1;
                IsAvailableForLearners = (byte)(itemData["isAvailableForLearners"]) == 1;
                IsVisibleInEducationCard = (byte)(itemData["isVisibleInEducationCard"]) == 1;
                // ToString on DBNull gives an empty string, so these text columns never load as
                // null, unlike TitleForLearners.
                Title = itemData["title"].ToString();
                TitleForLearners = itemData["titleForLearnersAdmin"] as string;
                Tag = itemData["tag"].ToString();
                Tag2 = itemData["tag2"].ToString();
                Description = itemData["description"].ToString();
                EducationTime = (int)itemData["educationTime"];
                CanRescore = ((byte)itemData["canRescore"] == 1);
                HasEducationTimePrecondition = !itemData.IsNull("hasEducationTimePrecondition") && ((byte)itemData["hasEducationTimePrecondition"] == 1);
                FirstReminderVariantTemplateId = itemData["firstReminderVariantTemplate_id"] as Guid?;
                SecondReminderVariantTemplateId = itemData["secondReminderVariantTemplate_id"] as Guid?;
                ExpirationReminderVariantTemplateId = itemData["expirationReminderVariantTemplate_id"] as Guid?;
                BeginReminderVariantTemplateId = itemData["beginReminderVariantTemplate_id"] as Guid?;
                CanRescoreAfterExpiration = ((byte)itemData["canRescoreAfterExpiration"] == 1);
                StatusOverrideInitialSpanMonths = itemData["overrideInitialMonths"] as int?;
                StatusOverrideSpanMonths = itemData["overrideSpanMonths"] as int?;
                StatusOverrideAlertSpanMonths = itemData["overrideAlertSpanMonths"] as int?;
                // Read as byte? and widened to int?; a value of any other type in this column
                // would load as null.
                StatusOverride2ndAlertSpanWeeks = itemData["override2ndAlertSpanWeeks"] as byte?;
                RequalificationPeriodType = itemData["requalificationPeriodType"] as int?;
                RequalificationSpanMonths = itemData["newCreditPointsSpanMonths"] as int?;
                this._createdByMandator = CommonHelper.GetGuid(itemData["mandator_id"]);
                _mainVersion = itemData["mainVersion"] as int?;
                _created = CommonHelper.GetDate(itemData["created"]);
                _createdByUserId = itemData["createdBy_user_id"] as int?;
                _createdBy = itemData["createdBy"].ToString();
                // The version creation date is required: DBNull here throws and aborts the load.
                _versionCreated = (DateTime)(itemData["versionCreated"]);
                _versionCreatedBy = itemData["versionCreatedBy"] as string;
                _versionCreatedByUserId = itemData["versionCreatedByUserId"] as int?;
                // Owner and global right are written into the lazily created Authorization object.
                Authorization.OwnerId = (int)itemData["OwnerId"];
                Authorization.Global = (Right)(itemData["RightGlobal"]);
                IsLinkGenerated = (bool)itemData["isLinkGenerated"];
                IsInfoLinkGenerated = (bool)itemData["isInfoLinkGenerated"];
                ImageFileId = itemData["image_file_id"] as Guid?;
                TrainerInfo = itemData["trainerInfo"].ToString();
                IsRateable = (byte)(itemData["isRateable"]) == 1;
                ShowRatingFromOthers = (byte)(itemData["showRatingFromOthers"]) == 1;
                IsAvailableForEduCatalog = (bool)itemData["isAvailableForEduCatalog"];
                IsRestrictedByTargetGroup = (bool)itemData["isRestrictedByTargetGroup"];
                Costs = itemData["costs"] as decimal?;
                CancellationPolicy = itemData["cancellationPolicy"] as string;
                Requirements = itemData["requirements"] as string;
                ContactId = itemData["contact_id"] as Guid?;
                IsPermissionRequired = (bool)itemData["isPermissionRequired"];
                MaximumParticipants = itemData["maximumParticipants"] as int?;
                DeleteAfterYears = itemData["deleteAfterYears"] as int?;
                // The week count is taken only for rateable items, and RatingReminderChecked
                // mirrors whether it is present.
                _ratingReminderWeeks = IsRateable ? itemData["ratingReminderWeeks"] as int? : null;
                RatingReminderChecked = _ratingReminderWeeks != null;
                // A DBNull certification type maps to CertificationType.None.
                _certificationType = itemData.IsNull("certificationType") ? CertificationType.None : (CertificationType)itemData["certificationType"];
                _certYearlyStartInterval = itemData["certYearlyInterval"] as byte?;
                _certYearlyStartYear = itemData["certYearlyStartYear"] as short?;
                _managerFirstReminderNotificationVariant_id = itemData["managerFirstReminderNotificationVariant_id"] as Guid?;
                _managerFirstReminderNotificationRecipients = itemData.IsNull("managerFirstReminderNotificationRecipients") ? (ManagerReCertNotificationRecipient?)null : (ManagerReCertNotificationRecipient)(itemData["managerFirstReminderNotificationRecipients"]);
                _managerSecondReminderNotificationVariant_id = itemData["managerSecondReminderNotificationVariant_id"] as Guid?;
                _managerSecondReminderNotificationRecipients = itemData.IsNull("managerSecondReminderNotificationRecipients") ? (ManagerReCertNotificationRecipient?)null : (ManagerReCertNotificationRecipient)(itemData["managerSecondReminderNotificationRecipients"]);
                _contentOwner = itemData.IsNull("contentOwner") ? null : itemData["contentOwner"].ToString();
                // The infoUrl column is optional in the row's table; when it is missing, InfoUrl
                // loads as null.
                _infoUrl = itemData.Table.Columns.Contains("infoUrl") ? itemData["infoUrl"] as string : null;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("{0}->{1}: {2}", nameof(ItemModel), nameof(LoadFromDataRow), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves an item to the database.
        /// </summary>
        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // map to BD data object
            var itemResult = ItemMapper.MapViewToDto(this, currentUser.MandantId);
            // A mapping failure aborts the save with an exception before anything is written.
            if (itemResult.Failure)
            {
                throw new Exception("Error mapping ItemModel to DTO in TrainingTitelModel");
            }

            var itemDTO = itemResult.Value;
            // The DTO stores a missing reminder week count as 0.
            itemDTO.RatingReminderWeeks = RatingReminderWeeks ?? 0;

            if (Id.HasValue)
            {
                itemDTO.Id = Id.Value;
            }

            // SaveItem returns the item id, which becomes Id; for a new item every later step
            // relies on this id.
            Id = BOItems.SaveItem(currentUser.UserId, currentUser.MandantId, Id, itemDTO, MainVersion);

            // These steps run in sequence without a surrounding try: an exception from
            // SaveContactInfo, the recertification calls or the OU permission save stops the rest,
            // while the catalog, rating and assignment saves log their own errors.
            SaveContactInfo(currentUser.MandantId);
            SaveEduCatalogAvailableForTargetGroupsAndOrgUnits();
            SaveExcludedRatingCategories();
            List<int> removedTargetGroups = new List<int>();
            if (_originalModel != null)
            {
                // Groups present in the original list but absent now are deleted; original {1, 2,
                // 3} and current {2} removes 1 and 3.
                removedTargetGroups = ((ItemModel)_originalModel).RecertificationExcludedTargetGroups.Except(RecertificationExcludedTargetGroups).ToList();
            }
            if (removedTargetGroups.Count > 0)
            {
                BOItems.RemoveRecertificationExcludedTargetGroups(Id.Value, removedTargetGroups);
            }
            // Without certification, or with a FixInterval certification whose span is null or 0,
            // the remaining exclusions are removed too; otherwise the current list is applied
            // whenever it differs from the original or is non-empty.
            if ((CertificationType == CertificationType.None || (CertificationType == CertificationType.FixInterval && (StatusOverrideSpanMonths == null || StatusOverrideSpanMonths == 0)))
                && RecertificationExcludedTargetGroups.Count > 0)
            {
                BOItems.RemoveRecertificationExcludedTargetGroups(Id.Value, RecertificationExcludedTargetGroups);
            }
            else if ((_originalModel != null && !ValueEquality.AreListsEqual(((ItemModel)_originalModel).RecertificationExcludedTargetGroups, RecertificationExcludedTargetGroups, false)) || RecertificationExcludedTargetGroups.Count > 0)
            {
                BOItems.ApplyRecertificationExcludedTargetGroups(Id.Value, RecertificationExcludedTargetGroups);
            }

            // OU permissions are written when they differ from the original model's; without an
            // original model the comparison is against null.
            if (!ValueEquality.AreDictionariesEqual(Authorization.OrganisationUnitsPermissions, ((ItemModel)_originalModel)?.Authorization.OrganisationUnitsPermissions))
            {
                BOItems.SaveItemOUPermissions(Id.Value, Authorization.OrganisationUnitsPermissions, currentUser.MandantId);
            }

            // Module, qualification and topic area links are saved last, once the item id is
            // known.
            SaveAssignments(currentUser);

        }


        #endregion

        #region protected methods
        /// <summary>
        /// Uses the default equality for T, which for classes without their own Equals, such as the
        /// assignment dictionaries, is reference identity; the field is written only when a change
        /// is flagged.
        /// </summary>
        protected void DetectChangeAndSet<T>(ref T oldValue, T newValue)
        {
            if(!EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                ChangeDetected();
                oldValue = newValue;
            }
        }

        #endregion

        #region module and module item assignment overloads
        /// <summary>
        /// Same reference-based change detection as the qualification and topic area dictionaries.
        /// </summary>
        public Dictionary<Guid, string> OriginalModuleAssignments { get => _OriginalModuleAssignments; set => DetectChangeAndSet(ref _OriginalModuleAssignments, value); }
        public Dictionary<Guid, string> ModuleAssignments { get => _moduleAssignments; set => DetectChangeAndSet(ref _moduleAssignments, value); }
        #endregion

        #region qualification assignment overloads

        #endregion

        #region topic area assignment overloads
        #endregion

        #region Contact methods

        /// <summary>
        /// Get Veldabex Item Contact information
        /// </summary>
        /// <param name="contactId">Id of contact</param>
        public Result<Contact> GetContactInfo(Guid? contactId)
        {
            // LoadDataFromDatabase uses the returned Result to replace the contact object.
            return BOContacts.GetContactInfo(contactId);
        }

        /// <summary>
        /// Saves contact information
        /// </summary>
        public bool SaveContactInfo(Guid mandatorId)
        {
            var result = false;
            var originalModel = _originalModel as ItemModel;
            // A model without an original counts as having had no contact; the created id is
            // written back into ContactInformation, which also changes ContactId.
            if (!Contact.IsNullOrEmpty(ContactInformation) && (originalModel == null || originalModel.ContactId == null))
            {
                // new contact
                ContactInformation.Id = BOContacts.CreateContact(mandatorId, ContactInformation, Id);
                result = true;
            }
            else if (originalModel != null && originalModel.ContactId != null && Contact.IsNullOrEmpty(ContactInformation))
            {
                // delete contact
                BOContacts.DeleteVeldabexContactPhysical(originalModel.ContactId.Value);
                result = true;
            }
            else if (originalModel != null && !ContactComparer.DataComparer.Equals(originalModel.ContactInformation, ContactInformation))
            {
                // update changed contact
                BOContacts.UpdateContact(ContactId.Value, ContactInformation);
                result = true;
            }

            return result;
        }
        #endregion

        #region eduCatalog availability for target groups and organizational units
        /// <summary>
        /// Saves the target groups and organizational units in which item should be available in the educational catalog
        /// </summary>
        /// <returns>The flag that iindicates if the changes have been saved</returns>
        protected bool SaveEduCatalogAvailableForTargetGroupsAndOrgUnits()
        {
            try
            {
                if (!IsRestrictedByTargetGroup && SelectedTargetGroups.Count > 0)
                {
                    SelectedTargetGroups.Clear();
                }

                if (!IsRestrictedByTargetGroup && SelectedOUsForEduCatalog.Count > 0)
                {
                    SelectedOUsForEduCatalog.Clear();
                }

                if (_originalModel == null
                   || !ValueEquality.AreListsEqual(SelectedTargetGroups.Keys.ToList(), ((ItemModel)_originalModel).SelectedTargetGroups.Keys.ToList(), false)
                   || !ValueEquality.AreListsEqual(SelectedOUsForEduCatalog, ((ItemModel)_originalModel).SelectedOUsForEduCatalog, false))
                {
                    BOItems.SaveAvailabilityForEduCatalog(Id, SelectedTargetGroups.Keys.ToList(), SelectedOUsForEduCatalog);
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("SaveEduCatalogAvailableForTargetGroupsAndOrgUnits: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Saves the excluded rating categories for this item
        /// </summary>
        /// <returns>True if changes have been saved, False otherwise</returns>
        protected bool SaveExcludedRatingCategories()
        {
            try
            {
                // Written on every save of an item with an Id, without comparing to the original
                // list.
                if (Id != null)
                {
                    BOItems.SaveExcludedRatingCategories(Id, ExcludedRatingCategories);
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("SaveExcludedRatingCategories: " + ex);
            }
            return false;
        }
        #endregion

        #region save assignments

        protected bool SaveAssignments(AppUser currentUser)
        {
            // Each of the three saves runs regardless of the others' results; the return value is
            // true if any of them changed something.
            bool assignmentsSaved = false;
            if(SaveModuleAssignments(currentUser))
            {
                assignmentsSaved = true;
            }

            if(SaveQualificationAssignments(currentUser))
            {
                assignmentsSaved = true;
            }

            if(SaveTopicAreaAssignments(currentUser))
            {
                assignmentsSaved = true;
            }

            return assignmentsSaved;
        }

        protected bool SaveModuleAssignments(AppUser currentUser)
        {

            bool assignmentsSaved = false;

            try
            {

                List<Guid> originalAssignedIds = OriginalModuleAssignments.Keys.ToList();
                List<Guid> destinationIds = ModuleAssignments.Keys.ToList();
                // SequenceEqual is order sensitive, so the same ids in another order enter the
                // loops, which then find nothing to add or remove.
                if (!originalAssignedIds.SequenceEqual(destinationIds))
                {
                    // Each removed module is unlinked, its item version is updated and its cache
                    // invalidated before the action is logged with the module title.
                    foreach (Guid id in originalAssignedIds.Where(guid => !destinationIds.Contains(guid)))
                    {
                        BOModules.Instance.RemoveItemFromModule(id, Id.Value);
                        BOModules.UpdateModuleItemsVersion(id);
                        BOModules.Instance.InvalidateModuleCache(null, id);
                        string moduleTitle = "";
                        try
                        {
                            // TryGetValue sets the out value to null when the key is missing,
                            // replacing the empty string.
                            OriginalModuleAssignments.TryGetValue(id, out moduleTitle);
                        } catch (Exception ex)
                        {
                            log.Error("\r\nTryGetValue Exception:" + ex.Message + " " + ex.StackTrace);
                        }
                        currentUser.LogAction(EnumAction.ActRemoveThemaFromModule,
                               string.Format("{0} '{1}' was removed from module '{2}'.",
                                       currentUser.Mandator.ResourceString(1033, "AdminTool.AdminModuleDesigner.ModuleItemTypes." + ((int)ItemType).ToString()),
                                       Title, moduleTitle),
                               0, id, Id);
                        assignmentsSaved = true;
                    };

                    // the assignment is not already set so we are setting it now
                    int sortOrder = 0;
                    // sortOrder is declared outside this loop and carries over: each new link gets
                    // one more than the largest of the module's existing orders and the previous
                    // value. Modules with maximum 4 and then 2 give 5 and then 6.
                    foreach (Guid id in destinationIds.Where(guid => !originalAssignedIds.Contains(guid)))
                    {
                        bool forceCompletion = false;
                        bool isMandatory = false;
                        DateTime? expirationDate = null;
                        DateTime? beginDate = null;
                        // New links get fixed defaults: not mandatory, no forced completion, no
                        // dates, and the exam begin date flag only for tests.
                        bool hasExamBeginDate = ItemType == ItemType.Test;
                        bool isStartOfModule = false;
                        bool isEndOfModule = false;
                        bool hasElearning = false;

                        // The module's items become a dictionary keyed by item id, which throws on
                        // a duplicate item id; only the sort order values are used.
                        foreach (int s in BOModules.Instance.GetModuleItems(currentUser.Mandator.Id, currentUser.Mandator.TrainingsMultiMandator, null, currentUser.Mandator.CombineModules,
                            id, currentUser.UserId).AsEnumerable().ToDictionary(row => row.Field<Guid>("item_id"), row => row.Field<int>("sortOrder")).Values)
                        {
                            if (s > sortOrder)
                            {
                                sortOrder = s;
                            }
                        }

                        sortOrder++;

                        BOModules.Instance.ApplyItemToModule(id, Id.Value, ItemType, forceCompletion, isMandatory, expirationDate, beginDate, hasExamBeginDate, sortOrder,
                            isStartOfModule, isEndOfModule, hasElearning);

                        string moduleTitle = "";
                        try
                        {
                            ModuleAssignments.TryGetValue(id, out moduleTitle);
                        }
                        catch (Exception ex)
                        {
                            log.Error("\r\nTryGetValue Exception:" + ex.Message + " " + ex.StackTrace);
                        }
                        currentUser.LogAction(EnumAction.ActAssignThemaToModule,
                                                                    string.Format("{0} '{1}' was assigned to module '{2}'.",
                                                                            currentUser.Mandator.ResourceString(1033, "AdminTool.AdminModuleDesigner.ModuleItemTypes." + ((int)ItemType).ToString()),
                                                                            Title, moduleTitle),
                                                                    0, id, Id);

                        // The version update and cache invalidation follow the new link, as in the
                        // removal branch.
                        BOModules.UpdateModuleItemsVersion(id);
                        BOModules.Instance.InvalidateModuleCache(null, id);

                        assignmentsSaved = true;
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining module changes; links already written stay,
                // and the result reports whether any were saved before the failure.
                log.Error("\r\nModule designer Exception:" + ex.Message + " " + ex.StackTrace);
            }

            return assignmentsSaved;
        }

        protected bool SaveQualificationAssignments(AppUser currentUser)
        {
            bool assignmentsSaved = false;

            try
            {

                List<Guid> originalAssignedIds = OriginalQualificationAssignments.Keys.ToList();
                List<Guid> destinationIds = QualificationAssignments.Keys.ToList();
                // Same order-sensitive comparison as for modules.
                if (!originalAssignedIds.SequenceEqual(destinationIds))
                {
                    foreach (Guid id in originalAssignedIds.Where(guid => !destinationIds.Contains(guid)))
                    {
                        // Removal goes through QualificationModel: load its page data, drop this
                        // item from its assigned items and save the whole qualification.
                        QualificationModel QualificationModel = new QualificationModel() { Id = id };
                        QualificationModel.InitPageData(currentUser);
                        QualificationModel.ItemsAssigned.Remove(Id.Value);
                        QualificationModel.Save(currentUser);
                        assignmentsSaved = true;
                    };

                    foreach (Guid id in destinationIds.Where(guid => !originalAssignedIds.Contains(guid)))
                    {
                        QualificationModel qualificationModel = new QualificationModel();
                        qualificationModel.Id = id;
                        qualificationModel.InitPageData(currentUser);
                        string QualificationTitle = "";
                        try
                        {
                            QualificationAssignments.TryGetValue(id, out QualificationTitle);
                        }
                        catch (Exception ex)
                        {
                            log.Error("\r\nTryGetValue Exception:" + ex.Message + " " + ex.StackTrace);
                        }
                        // The added entry uses this item's id as key and the title stored in
                        // QualificationAssignments under the qualification id.
                        qualificationModel.ItemsAssigned.Add(Id.Value, QualificationTitle);
                        qualificationModel.Save(currentUser);
                        assignmentsSaved = true;
                    };
                }
            }
            catch (Exception ex)
            {
                // As with modules, an exception stops the remaining changes while saved
                // qualifications stay saved.
                log.Error("\r\nModule designer Exception:" + ex.Message + " " + ex.StackTrace);
            }

            return assignmentsSaved;
        }

        protected bool SaveTopicAreaAssignments(AppUser currentUser)
        {
            bool assignmentsSaved = false;

            try
            {

                List<Guid> originalAssignedIds = OriginalTopicAreaAssignments.Keys.ToList();
                List<Guid> destinationIds = TopicAreaAssignments.Keys.ToList();
                if (!originalAssignedIds.SequenceEqual(destinationIds))
                {
                    foreach (Guid id in originalAssignedIds.Where(guid => !destinationIds.Contains(guid)))
                    {
                        // Removal rewrites the area's whole item list without this item; with a
                        // null Id nothing matches and the list is written back unchanged.
                        var currentAssignments = BOTopicArea.GetTopicAreaItems(id, currentUser.MandantId);

                        currentAssignments.RemoveAll((x) =>
                        {
                            var topicAreaItemId = x.Key;
                            if (Id == null)
                            {
                                return false;
                            }
                            return topicAreaItemId == Id;
                        });

                        BOTopicArea.AssignItemsToTopicArea(id, currentAssignments, currentUser.MandantId);
                        string topicAreaTitle = "";

                        try
                        {
                            TopicAreaAssignments.TryGetValue(id, out topicAreaTitle);
                        }
                        catch (Exception ex)
                        {
                            log.Error("\r\nTryGetValue Exception:" + ex.Message + " " + ex.StackTrace);
                        }

                        currentUser.LogAction(EnumAction.ActEditTopicArea, string.Format("{0} '{1}' was assigned to topic area '{2}'.", currentUser.Mandator.ResourceString(1033, "AdminTool.AdminModuleDesigner.ModuleItemTypes." + ((int)ItemType).ToString()),
                            Title,
                            topicAreaTitle),
                            0, id, Id);

                        assignmentsSaved = true;
                    };


                    foreach (Guid id in destinationIds.Where(guid => !originalAssignedIds.Contains(guid)))
                    {
                        // Unlike modules, sortOrder restarts at 1 for each topic area, so existing
                        // orders 1 and 3 give 4 and an empty area gives 2.
                        var sortOrder = 1;

                        // first check the item amount
                        var currentAssignments = BOTopicArea.GetTopicAreaItems(id, currentUser.MandantId);
                        foreach (var s in currentAssignments)
                        {
                            if (s.Value > sortOrder)
                            {
                                sortOrder = s.Value;
                            }
                        }

                        sortOrder++;

                        // add new item 
                        currentAssignments.Add(new KeyValuePair<Guid, int>(Id.Value, sortOrder));

                        // save changes
                        BOTopicArea.AssignItemsToTopicArea(id, currentAssignments, currentUser.MandantId);

                        string topicAreaTitle = "";
                        try
                        {
                            TopicAreaAssignments.TryGetValue(id, out topicAreaTitle);
                        }
                        catch (Exception ex)
                        {
                            log.Error("\r\nTryGetValue Exception:" + ex.Message + " " + ex.StackTrace);
                        }
                        currentUser.LogAction(EnumAction.ActEditTopicArea, string.Format("{0} '{1}' was assigned to topic area '{2}'.", currentUser.Mandator.ResourceString(1033, "AdminTool.AdminModuleDesigner.ModuleItemTypes." + ((int)ItemType).ToString()),
                                Title,
                                topicAreaTitle),
                                0, id, Id);

                        assignmentsSaved = true;
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining topic area changes; areas already written stay
                // changed.
                log.Error("\r\nModule designer Exception:" + ex.Message + " " + ex.StackTrace);
            }

            return assignmentsSaved;
        }

        #endregion
    }
}
