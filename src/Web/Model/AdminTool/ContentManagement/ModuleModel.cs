/*
 * Edit model for a learning module in the admin content tool. It holds the module's settings, its
 * ordered item list and its education-offer assignments, layered on the common item data from
 * ItemModel. Every tracked setter compares the new value with the old one before storing it and
 * raises a local change flag; HasChanged combines that flag with the base flag, and ResetChanges
 * clears both. LoadDataFromDatabase fills the model from the module DTO and from separate item,
 * offer and qualification queries, and Validate adds curriculum rules to the base checks.
 * SaveDataToDatabase saves a version through ModulesVersioningCoordinator and saves side data,
 * then compares the model with the original to log item changes and to attach or detach offers.
 */
namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Linq;

    using log4net;

    using WELRODOR.Utils;

    using Veldabex.BizObjects;
    using Veldabex.BizObjects.Comparers;
    using Veldabex.BizObjects.DataAccess;
    using Veldabex.BizObjects.Versioning;
    using Veldabex.BizObjects.Versioning.Modules;

    using ScoringMode = Veldabex.BizObjects.BOItems.ScoringMode;
    using Serializable_VeldabexAppModels = System.SerializableAttribute;
    using ComVisible_VeldabexAppModels = System.Runtime.InteropServices.ComVisibleAttribute;

    [Serializable_VeldabexAppModels]
    [ComVisible_VeldabexAppModels(true)]
    public class ModuleModel : ItemModel
    {
        /// <summary>
        /// Class-wide logger. It is used only when the module record cannot be found during load.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ModuleModel));

        /// <summary>
        /// Local dirty flag for this class's own settings. ChangeDetected sets it and HasChanged
        /// ORs it in, so a change here marks the whole model as changed even when the base reports
        /// no change.
        /// </summary>
        private bool _hasChangedLocal;

        /// <summary>
        /// The module's items in sort order. Load replaces this field directly, so
        /// DetectChangeAndSet is not involved. Assigning through the property does go through
        /// DetectChangeAndSet.
        /// </summary>
        private List<ModuleItem> _itemsAssigned = new List<ModuleItem>();

        /// <summary>
        /// Education offers keyed by offer id, with the offer title as the value. The save diffs
        /// these keys against the original model's keys to decide which offers to attach or detach.
        /// The titles are used only in log text.
        /// </summary>
        private Dictionary<System.Guid, string> _eduOfferAssignments = new Dictionary<System.Guid, string>();

        private int _sortOrder;
        private bool _addItemScoreToModuleScore;
        private bool _showInAppointments;
        private Veldabex.Core.Enums.ModuleTimeRestrictionType _timeRestrictionType;
        private int? _availableFromWeeks;
        private int? _availableToWeeks;
        private System.DateTime? _availableFrom;
        private System.DateTime? _availableTo;
        private string _target;
        private string _participants;
        private string _courseUnits;
        private string _trainers;
        private bool _isCurriculum;
        /// <summary>
        /// Nullable, so that a value that was never assigned can be told apart from an assigned
        /// default; see the ScoringMode property.
        /// </summary>
        private ScoringMode? _scoringMode;
        private bool _notificationEnabled;
        private bool _availabilityNotificationEnabled;
        private int? _notificationStartWeeks;
        private int? _notificationEndWeeks;
        private int? _repeatNotificationInWeeks;
        private System.Guid? _chatId;
        private bool _moduleHasItemDependency;
        private Veldabex.Core.Enums.ModuleViewMode _viewMode;
        private Veldabex.Core.Enums.LearningPathBackgroundType _learningPathBackgroundType;

        /// <summary>
        /// Rejects null and other types, returns true at once for the same instance, and otherwise
        /// defers to ModuleComparer.ViewComparer. Two distinct instances are therefore equal
        /// whenever that comparer says so, not by identity.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (!(other is ModuleModel))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return ModuleComparer.ViewComparer.Equals(this, other as ModuleModel);
        }

        /// <summary>
        /// Called by the tracked setters only after they have found a differing value. It only ever
        /// sets the flag; nothing in this class clears it except ResetChanges.
        /// </summary>
        protected void ChangeDetected()
        {
            _hasChangedLocal = true;
        }

        public override void ResetChanges()
        {
            // The base state is reset first and the local flag second, so afterwards HasChanged
            // reflects only what the base reports after its own reset.
            base.ResetChanges();
            _hasChangedLocal = false;
        }

        public override bool HasChanged
        {
            // True when either the inherited tracking or any tracked setter of this class has
            // recorded a change.
            get => base.HasChanged || _hasChangedLocal;
        }

        public List<ModuleItem> ItemsAssigned
        {
            get => _itemsAssigned;
            // Replacing the list goes through the inherited DetectChangeAndSet. Adding or removing
            // entries on the returned list in place never passes through this setter.
            set => DetectChangeAndSet(ref _itemsAssigned, value);
        }

        public Dictionary<System.Guid, string> EduOfferAssignments
        {
            get => _eduOfferAssignments;
            set => DetectChangeAndSet(ref _eduOfferAssignments, value);
        }

        /// <summary>
        /// The same pattern as the other tracked setters. Setting SortOrder from 3 to 3 leaves the
        /// flag untouched, while setting it from 3 to 4 calls ChangeDetected and then stores 4.
        /// </summary>
        public int SortOrder
        {
            get => _sortOrder;
            set
            {
                if (_sortOrder != value)
                {
                    ChangeDetected();
                    _sortOrder = value;
                }
            }
        }

        /// <summary>
        /// A plain auto-property with no change tracking. It carries NotViewEquatable, as does
        /// ModuleHasItemDependency.
        /// </summary>
        [NotViewEquatable]
        public int CalculatedItemSumEducationTime { get; set; }

        public bool AddItemScoreToModuleScore
        {
            get => _addItemScoreToModuleScore;
            set
            {
                if (_addItemScoreToModuleScore != value)
                {
                    ChangeDetected();
                    _addItemScoreToModuleScore = value;
                }
            }
        }

        public bool ShowInAppointments
        {
            get => _showInAppointments;
            set
            {
                if (_showInAppointments != value)
                {
                    ChangeDetected();
                    _showInAppointments = value;
                }
            }
        }

        public Veldabex.Core.Enums.ModuleTimeRestrictionType TimeRestrictionType
        {
            get => _timeRestrictionType;
            set
            {
                if (_timeRestrictionType != value)
                {
                    ChangeDetected();
                    _timeRestrictionType = value;
                }
            }
        }

        /// <summary>
        /// Lifted int? comparison: null and 0 count as different, so setting 0 over null flags a
        /// change.
        /// </summary>
        public int? AvailableFromWeeks
        {
            get => _availableFromWeeks;
            set
            {
                if (_availableFromWeeks != value)
                {
                    ChangeDetected();
                    _availableFromWeeks = value;
                }
            }
        }

        public int? AvailableToWeeks
        {
            get => _availableToWeeks;
            set
            {
                if (_availableToWeeks != value)
                {
                    ChangeDetected();
                    _availableToWeeks = value;
                }
            }
        }

        public System.DateTime? AvailableFrom
        {
            get => _availableFrom;
            set
            {
                if (_availableFrom != value)
                {
                    ChangeDetected();
                    _availableFrom = value;
                }
            }
        }

        public System.DateTime? AvailableTo
        {
            get => _availableTo;
            set
            {
                if (_availableTo != value)
                {
                    ChangeDetected();
                    _availableTo = value;
                }
            }
        }

        /// <summary>
        /// String != compares by value, so assigning an equal string is not a change. Null and an
        /// empty string still count as different.
        /// </summary>
        public string Target
        {
            get => _target;
            set
            {
                if (_target != value)
                {
                    ChangeDetected();
                    _target = value;
                }
            }
        }
        public string Participants
        {
            get => _participants;
            set
            {
                if (_participants != value)
                {
                    ChangeDetected();
                    _participants = value;
                }
            }
        }

        public string CourseUnits
        {
            get => _courseUnits;
            set
            {
                if (_courseUnits != value)
                {
                    ChangeDetected();
                    _courseUnits = value;
                }
            }
        }

        public string Trainers
        {
            get => _trainers;
            set
            {
                if (_trainers != value)
                {
                    ChangeDetected();
                    _trainers = value;
                }
            }
        }

        public bool IsCurriculum
        {
            get => _isCurriculum;
            set
            {
                if (_isCurriculum != value)
                {
                    ChangeDetected();
                    _isCurriculum = value;
                }
            }
        }

        /// <summary>
        /// The getter returns the enum's default while the field is unset. The setter treats an
        /// unset field as different from any value, so the first assignment always calls
        /// ChangeDetected, even when it stores the default. Because of this, the constructors'
        /// NoScore assignment leaves a new model with the local flag raised until ResetChanges
        /// runs.
        /// </summary>
        public ScoringMode ScoringMode
        {
            get => _scoringMode.GetValueOrDefault();
            set
            {
                if (!_scoringMode.HasValue || _scoringMode.Value != value)
                {
                    ChangeDetected();
                    _scoringMode = value;
                }
            }
        }



        public bool NotificationEnabled
        {
            get => _notificationEnabled;
            set
            {
                if (_notificationEnabled != value)
                {
                    ChangeDetected();
                    _notificationEnabled = value;
                }
            }
        }

        public bool AvailabilityNotificationEnabled
        {
            get => _availabilityNotificationEnabled;
            set
            {
                if (_availabilityNotificationEnabled != value)
                {
                    ChangeDetected();
                    _availabilityNotificationEnabled = value;
                }
            }
        }

        public int? NotificationStartWeeks
        {
            get => _notificationStartWeeks;
            set
            {
                if (_notificationStartWeeks != value)
                {
                    ChangeDetected();
                    _notificationStartWeeks = value;
                }
            }
        }

        public int? NotificationEndWeeks
        {
            get => _notificationEndWeeks;
            set
            {
                if (_notificationEndWeeks != value)
                {
                    ChangeDetected();
                    _notificationEndWeeks = value;
                }
            }
        }

        public int? RepeatNotificationInWeeks
        {
            get => _repeatNotificationInWeeks;
            set
            {
                if (_repeatNotificationInWeeks != value)
                {
                    ChangeDetected();
                    _repeatNotificationInWeeks = value;
                }
            }
        }

        public System.Guid? ChatId
        {
            get => _chatId;
            set
            {
                if (_chatId != value)
                {
                    ChangeDetected();
                    _chatId = value;
                }
            }
        }

        /// <summary>
        /// Filled during load from BOModules.ModuleHasDependency. Unlike the other setters it never
        /// calls ChangeDetected, so it never raises the local change flag.
        /// </summary>
        [NotViewEquatable]
        public bool ModuleHasItemDependency
        {
            get => _moduleHasItemDependency;
            set
            {
                if (_moduleHasItemDependency != value)
                {
                    _moduleHasItemDependency = value;
                }
            }
        }
        public Veldabex.Core.Enums.ModuleViewMode ViewMode
        {
            get => _viewMode;
            set
            {
                if (_viewMode != value)
                {
                    ChangeDetected();
                    _viewMode = value;
                }
            }
        }

        public Veldabex.Core.Enums.LearningPathBackgroundType LearningPathBackgroundType
        {
            get => _learningPathBackgroundType;
            set
            {
                if (_learningPathBackgroundType != value)
                {
                    ChangeDetected();
                    _learningPathBackgroundType = value;
                }
            }
        }

        /// <summary>
        /// Hides the inherited property with the same name; it reads and writes the base value
        /// directly.
        /// </summary>
        public new int? StatusOverrideSpanMonths
        {
            get => base.StatusOverrideSpanMonths;
            set => base.StatusOverrideSpanMonths = value;
        }

        /// <summary>
        /// Hides the inherited property. Turning catalog availability off also clears IsCurriculum
        /// through its tracked setter. This happens only when the property is set through a
        /// ModuleModel reference; code that holds the object as ItemModel reaches the base setter,
        /// and IsCurriculum stays as it was.
        /// </summary>
        public new bool IsAvailableForEduCatalog
        {
            get => base.IsAvailableForEduCatalog;
            set
            {
                base.IsAvailableForEduCatalog = value;

                if (!value)
                {
                    IsCurriculum = false;
                }
            }
        }

        /// <summary>
        /// Marks the item as a module and assigns NoScore, which raises the local change flag as
        /// described at ScoringMode.
        /// </summary>
        public ModuleModel() : base()
        {
            ItemType = Veldabex.Core.Enums.ItemType.Module;
            ScoringMode = ScoringMode.NoScore;
        }

        /// <summary>
        /// Same setup as the parameterless constructor, with the version passed on to the base.
        /// </summary>
        public ModuleModel(int version) : base(version)
        {
            ItemType = Veldabex.Core.Enums.ItemType.Module;
            ScoringMode = ScoringMode.NoScore;
        }

        /// <summary>
        /// Starts from the base results and appends up to three curriculum-related results, each
        /// independent of the others. A module that is not a curriculum gets only the base results.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
        {
            List<ValidationResult> validationResults = base.Validate(validationContext, currentUser).ToList();

            if (IsCurriculum)
            {
                // A curriculum may not require permission or have a positive status override span.
                // For example, a span of 0 or null passes, while a span of 12 adds a result.
                if (IsPermissionRequired || (StatusOverrideSpanMonths.HasValue && StatusOverrideSpanMonths.Value > 0))
                {
                    validationResults.Add(InvalidResult(
                        "AdminTool.AdminModuleEdit.Warning.CombiningCurriculumWithRecertificationOrApproval",
                        "AdminTool.General.Caption.CurriculumWithRecertificationOrApproval",
                        currentUser));
                }
            }

            // ModuleHasItemDependency comes from the separate query made during load, not from the
            // DTO.
            if (IsCurriculum && ModuleHasItemDependency)
            {
                validationResults.Add(InvalidResult(
                        "AdminTool.AdminModuleEdit.Warning.CombiningCurriculumWithModuleItemDependency",
                        "AdminTool.General.Caption.CurriculumWithModuleItemDependency",
                        currentUser));
            }

            // Clearing catalog availability through this class also clears IsCurriculum, but
            // setting IsCurriculum to true afterwards, or going through the base property, can
            // still reach this state.
            if (IsCurriculum && !IsAvailableForEduCatalog)
            {
                validationResults.Add(InvalidResult(
                        "AdminTool.AdminModuleEdit.Warning.CombiningCurriculumWithoutCatalogAvailability",
                        "AdminTool.General.Caption.CurriculumWithModuleIWithoutCatalog",
                        currentUser));
            }

            return validationResults;
        }

        /// <summary>
        /// Runs the base load first, then the module-specific fields. Both early returns keep
        /// whatever the base load produced.
        /// </summary>
        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            base.LoadDataFromDatabase(currentUser);
            // A new, unsaved module has nothing to load here. It only takes the mandator's default
            // for visibility in the education card.
            if (!Id.HasValue)
            {
                IsVisibleInEducationCard = currentUser.Mandator.IsModuleVisibleInEducationCardDefault;
                return;
            }

            // Loads the DTO for the model's current Version, not necessarily the latest one.
            Veldabex.Core.DTO.Module moduleDTO = ((IModuleData)new DbModuleData()).GetModule(Id.Value, currentUser, Version);
            if (moduleDTO == null)
            {
                // A missing module is only logged. The model keeps its defaults, and the items and
                // offers are not loaded.
                Log.WarnFormat("Failed to retrieve module for Id '{0}' when calling LoadDataFromDatabase.", Id.Value);
                return;
            }

            // A null scoring mode in the DTO becomes enum value 0 through the cast.
            ScoringMode = (ScoringMode)(moduleDTO.ScoringMode ?? 0);

            // These assignments go through the tracked setters, so every value that differs from
            // the current field raises the local change flag.
            ViewMode = moduleDTO.ViewMode;
            LearningPathBackgroundType = moduleDTO.LearningPathBackgroundType;

            AddItemScoreToModuleScore = moduleDTO.AddItemScoreToModuleScore;
            ShowInAppointments = moduleDTO.ShowInAppointments;
            TimeRestrictionType = moduleDTO.TimeRestrictionType;
            AvailableFromWeeks = moduleDTO.AvailableFromWeeks;
            AvailableToWeeks = moduleDTO.AvailableToWeeks;
            AvailableFrom = moduleDTO.AvailableFrom;
            AvailableTo = moduleDTO.AvailableTo;
            Participants = moduleDTO.Participants;
            CourseUnits = moduleDTO.CourseUnits;
            Trainers = moduleDTO.Trainers;
            IsCurriculum = moduleDTO.IsCurriculum;
            Target = moduleDTO.Target;
            NotificationEnabled = CommonHelper.GetBool(moduleDTO.NotificationEnabled, false);
            NotificationStartWeeks = moduleDTO.NotificationStartWeeks;
            NotificationEndWeeks = moduleDTO.NotificationEndWeeks;
            RepeatNotificationInWeeks = moduleDTO.RepeatNotificationInWeeks;
            AvailabilityNotificationEnabled = CommonHelper.GetBool(moduleDTO.AvailabilityNotificationEnabled, false);
            // Taken from a separate query instead of the DTO. Its setter does not raise the change
            // flag.
            ModuleHasItemDependency = BOModules.ModuleHasDependency(Id.Value);
            ChatId = moduleDTO.ChatId;

            int rowCount = 0;
            // Page 1 with a page size of int.MaxValue requests every item of every type in a
            // single page.
            DataTable rankedItems = BOModules.Instance.SelectByModule(Id.Value, Veldabex.Core.Enums.ItemType.All, 1,
                int.MaxValue, ref rowCount, BOModules.ItemSortSpec.SortOrder_Asc, currentUser);

            // When the query returns null, the existing list is kept. Otherwise the rows are
            // sorted by sortOrder again in memory and mapped column by column. Field<int> throws
            // on a DBNull value in any column read as non-nullable.
            if (rankedItems != null)
            {
                _itemsAssigned = rankedItems.AsEnumerable()
                    .OrderBy(x => x.Field<int>("sortOrder"))
                    .Select(x => new ModuleItem
                    {
                        Id = x.Field<System.Guid>("id"),
                        ModuleId = x.Field<System.Guid>("module_id"),
                        ItemId = x.Field<System.Guid>("item_id"),
                        Version = x.Field<int>("version"),
                        Hidden = x.Field<int>("hidden"),
                        ManualStart = x.Field<int>("manualStart"),
                        AvailableFrom = x.Field<System.DateTime?>("availableFrom"),
                        AvailableTo = x.Field<System.DateTime?>("availableTo"),
                        ShowInAppointments = x.Field<int>("showInAppointments"),
                        SortOrder = x.Field<int>("sortOrder"),
                        IsPrecondition = x.Field<int?>("isPrecondition"),
                        DependsOnPreconditions = x.Field<int?>("dependsOnPreconditions"),
                        IsOptional = x.Field<int?>("isOptional")
                    })
                    .ToList();
            }

            DataTable assignedEduOffers = BOItems.GetAssignedEduOffers(Id.Value, currentUser.Mandator, currentUser);

            // A null table gives an empty dictionary. A repeated offer id would make ToDictionary
            // throw.
            _eduOfferAssignments = assignedEduOffers?.AsEnumerable().ToDictionary(r => r.Field<System.Guid>("id"), r => r.Field<string>("title")) ?? new Dictionary<System.Guid, string>();

            DataTable assignedQualifications = BOQualifications.SelectByItem(currentUser.Mandator.Id, Id.Value);
            // Qualifications are mapped the same way, but assigned through the
            // QualificationAssignments property instead of a field.
            QualificationAssignments = assignedQualifications?.AsEnumerable().ToDictionary(r => r.Field<System.Guid>("id"), r => r.Field<string>("title")) ?? new Dictionary<System.Guid, string>();
        }

        /// <summary>
        /// Saves the versioned module data and side data, logs the edit, and then compares the
        /// current state with _originalModel to log item changes and to apply offer attachments.
        /// </summary>
        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Captured before the Id is generated, because afterwards Id always has a value and
            // the log could no longer tell a new module from an edited one.
            bool isNewModule = !Id.HasValue;

            if (isNewModule)
            {
                // Generated first, so that every later step can rely on Id.Value.
                Id = System.Guid.NewGuid();
            }

            // May be null. The item and offer diffs below are skipped when it is.
            ModuleModel originalModel = _originalModel as ModuleModel;
            Veldabex.BizObjects.Mandator mandator = currentUser.Mandator;
            int currentUserId = currentUser.UserId;

            // For a multi-mandator training setup the curriculum flag is forced off, through the
            // tracked setter, before anything is saved.
            if (currentUser.Mandator.TrainingsMultiMandator)
            {
                if (IsCurriculum)
                {
                    IsCurriculum = false;
                }
            }

            // Later steps are combined with |=, which always evaluates its right side, so each
            // save step runs whatever the earlier steps returned.
            bool somethingChanged = SaveContactInfo(currentUser.MandantId);

            Veldabex.Core.Result<bool> moduleChanged = CreateModuleVersionCoordinator().SaveVersion(originalModel, this, mandator.Id, currentUserId, mandator.CountAllTrainingTitlesForStatus);

            // A failed version save throws after the contact info has already been saved, and none
            // of the later steps run.
            if (moduleChanged.Failure)
            {
                throw new System.Exception("Error saving the version details for ModuleModel");
            }

            somethingChanged |= moduleChanged.Value;

            // Search results for this module are deleted on every save, whether or not anything
            // changed.
            BOSearch.DeleteSearchResultsPhysical(Id);

            somethingChanged |= SaveExcludedRatingCategories();

            somethingChanged |= SaveEduCatalogAvailableForTargetGroupsAndOrgUnits();

            // Only the contact, version, rating-category and catalog-visibility steps above feed
            // this log decision.
            if (somethingChanged)
            {
                currentUser.LogAction(isNewModule? EnumAction.NewModule : EnumAction.EditedModule, 
                    $"Module title = '{Title}', titleForLearners = '{TitleForLearners}'", 0, Id.Value);
            }

            #region Log Module Item Assignements, Removals and Reorders

            // Item changes are logged here, not saved. For example, original A,B,C against current
            // B,C,D logs A as removed and D as assigned.
            if (originalModel != null && !ValueEquality.AreEnumerablesEqual(originalModel.ItemsAssigned, ItemsAssigned))
            {
                IEnumerable<System.Guid> deletedItems = originalModel.ItemsAssigned.Select(mi => mi.ItemId).ToList()
                    .Except(ItemsAssigned.Select(mi => mi.ItemId).ToList());
                if (deletedItems.Any())
                {
                    currentUser.LogAction(EnumAction.RemovedItems,
                        $"Removed item(s): {string.Join(",", originalModel.ItemsAssigned.Where(mi => deletedItems.Contains(mi.ItemId)).Select(mi => mi.ItemId))}. In module {Title}.", 0, Id.Value);
                }
                IEnumerable<System.Guid> addedItems = ItemsAssigned.Select(mi => mi.ItemId).ToList()
                    .Except(originalModel.ItemsAssigned.Select(mi => mi.ItemId).ToList());
                if (addedItems.Any())
                {
                    currentUser.LogAction(EnumAction.AssignedItems,
                        $"Assigned item(s): {string.Join(",", ItemsAssigned.Where(mi => addedItems.Contains(mi.ItemId)).Select(mi => mi.ItemId))}. In module {Title}.", 0, Id.Value);
                }
                // The same item set in a different order logs each item whose position moved. For
                // example, A,B,C becoming B,A,C logs A and B.
                if (!deletedItems.Any() && !addedItems.Any())
                {
                    currentUser.LogAction(EnumAction.ReorderedItems,
                        $"Reordered item(s): {string.Join(",", originalModel.ItemsAssigned.Where(mi => ItemsAssigned.Select(a => a.ItemId).ToList().IndexOf(mi.ItemId) != originalModel.ItemsAssigned.Select(b => b.ItemId).ToList().IndexOf(mi.ItemId)).Select(mi => mi.ItemId))}. In module {Title}.",
                        0, Id.Value);
                }
            }

            #endregion

            #region Apply the EduCatalog-Assignments to the Module
            // Runs only when the list of offer keys differs from the original. Because toAdd and
            // toRemove come from Except, a difference in key order alone leaves both empty, and
            // nothing is applied.
            if (originalModel != null && !ValueEquality.AreListsEqual(originalModel.EduOfferAssignments.Keys.ToList(), EduOfferAssignments.Keys.ToList()))
            {
                List<System.Guid> current = originalModel.EduOfferAssignments?.Keys?.ToList() ?? new List<System.Guid>();
                List<System.Guid> updated = EduOfferAssignments?.Keys?.ToList() ?? new List<System.Guid>();

                List<System.Guid> toAdd = updated.Except(current).ToList();
                List<System.Guid> toRemove = current.Except(updated).ToList();

                if (toAdd.Any() || toRemove.Any())
                {
                    if (toAdd.Any())
                    {
                        foreach (System.Guid eduOfferId in toAdd)
                        {
                            // Appends the module at the end of each offer. For example, an offer
                            // that already has 3 module rows gets sort order 4.
                            var model = new Veldabex.Core.DTO.EduOfferModule
                            {
                                EduOfferId = eduOfferId,
                                ModuleId = Id.Value,
                                SortOrder = BOEduOffer.Instance.GetEduOfferModules(mandator.Id, eduOfferId.ToString(), currentUserId).Rows.Count + 1,
                                IsPrecondition = false,
                                DependsOnPreconditions = false
                            };
                            BOEduOffer.Instance.ApplyModuleToEduOffer(model);
                        }

                        currentUser.LogAction(
                                EnumAction.AttachedEduOfferToModule,
                                $"Attached eduOffer(s): {string.Join(",", EduOfferAssignments.Where(pair => toAdd.Contains(pair.Key)).Select(pair => pair.Value))}. To module {Title}.",
                                0, Id.Value);
                    }

                    if (toRemove.Any())
                    {
                        foreach (System.Guid eduOfferId in toRemove)
                        {
                            BOEduOffer.Instance.RemoveModuleFromEduOffer(Id.Value, eduOfferId);
                        }

                        // Titles come from the original dictionary, because the removed ids are no
                        // longer present in the current one.
                        currentUser.LogAction(
                            EnumAction.AttachedEduOfferToModule,
                            $"Detached eduOffer(s): {string.Join(",", originalModel.EduOfferAssignments.Where(pair => toRemove.Contains(pair.Key)).Select(pair => pair.Value))}. From module {Title}.",
                            0, Id.Value);
                    }

                    // Each offer that was touched gets one version update, after all attach and
                    // detach calls have run.
                    foreach (System.Guid updatedEduOfferId in toAdd.Concat(toRemove).Distinct())
                    {
                        BOEduOffer.UpdateEduOfferModulesVersion(updatedEduOfferId);
                    }

                    somethingChanged = true;
                }
            }
            #endregion

            // Qualification assignments are saved last, after the offer changes.
            somethingChanged |= SaveQualificationAssignments(currentUser);
        }

        /// <summary>
        /// Builds a new coordinator on each call, from new data-access objects plus the inherited
        /// ItemData.
        /// </summary>
        private ModulesVersioningCoordinator CreateModuleVersionCoordinator()
        {
            return new ModulesVersioningCoordinator(
                new DbModuleData(),
                ItemData,
                new Veldabex.BizObjects.DataAccess.DbAuthorizationData(),
                new BORecertificationExcludedTargetGroups(),
                new VersionCommitManager(new DbVersionData()));
        }
    }
}
