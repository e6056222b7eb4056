/*
 * Models an education offer item built on ItemModel. Equality is delegated to a view comparer, and
 * setters flag local changes the same way HasChanged reports them. LoadDataFromDatabase reads the
 * offer's scalar fields, then its applied modules and its target groups into dictionaries keyed by
 * id with titles as values. SaveDataToDatabase assigns an Id to new offers and saves versioned
 * data and catalog availability. It then diffs module and target-group keys against
 * _originalModel, applies the differences, and logs them. The mandator setting can turn Voluntary
 * into Mandatory on both load and save.
 */
using Veldabex.BizObjects;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Versioning;
using Veldabex.BizObjects.Versioning.EduOffers;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELRODOR.Utils;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EduOfferModel : ItemModel
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(EduOfferModel));

        /// <summary>
        /// Keyed by seminar Guid with the module title. Key order matters because the save compares
        /// key sequences, not sets.
        /// </summary>
        private Dictionary<Guid, string> _modulesAssigned = new Dictionary<Guid, string>();
        /// <summary>
        /// Keyed by target group id with its title; key order is compared the same way when saving.
        /// </summary>
        private Dictionary<int, string> _targetGroupsAssigned = new Dictionary<int, string>();
        private bool _hasChangedLocal = false;
        private int? _sortOrder;
        /// <summary>
        /// Set to true only by OverridePropertiesWithMandatorConfig when it forces IsMandatory, and
        /// exposed read-only through IsMandatoryChangedByConfig.
        /// </summary>
        private bool _isMandatoryChangedByConfig;
        private MandatorySelection _isMandatory;
        private int? _weight = null;

        /// <summary> Makes equality concern only actually edited properties (no internal technical ones) </summary>
        public override bool Equals(object other)
        {
            // A null or non-EduOfferModel argument is never equal, and the same reference is
            // always equal. Anything else is decided by EduOfferComparer.ViewComparer.
            if (other == null) return false;
            if (!(other is EduOfferModel)) return false;
            if (ReferenceEquals(this, other)) return true;

            return EduOfferComparer.ViewComparer.Equals(this, other as EduOfferModel);
        }

        protected void ChangeDetected()
        {
            _hasChangedLocal = true;
        }

        public override void ResetChanges()
        {
            base.ResetChanges();
            _hasChangedLocal = false;
        }

        public override bool HasChanged
        {
            get { return base.HasChanged || _hasChangedLocal; }
        }

        public Dictionary<Guid, string> ModulesAssigned
        {
            get { return _modulesAssigned; }
            set { this.DetectChangeAndSet(ref _modulesAssigned, value); }
        }

        public Dictionary<int, string> TargetGroupsAssigned
        {
            get { return _targetGroupsAssigned; }
            set { this.DetectChangeAndSet(ref _targetGroupsAssigned, value); }
        }

        public int? SortOrder
        {
            get { return _sortOrder; }
            set
            {
                if (_sortOrder != value)
                {
                    ChangeDetected();
                    _sortOrder = value;
                }
            }
        }

        public bool IsMandatoryChangedByConfig
        {
            get { return _isMandatoryChangedByConfig; }
        }

        /// <remarks>
        /// If the value is set to MandatorySelection.Voluntary and
        /// the appuser's mandator is not configured to allow them to choose optional eduoffers,
        /// then upon AutomaticBinding this value will be overridden in the UI to MandatorySelection.Mandatory,
        /// see also EduOfferModel.OverridePropertiesWithMandatorConfig()
        /// </remarks>
        public MandatorySelection IsMandatory
        {
            get { return _isMandatory;}
            set
            {
                if (_isMandatory != value)
                {
                    ChangeDetected();
                    _isMandatory = value;
                }
            }
        }

        public Guid MandatorId { get; set; }

        /// <summary>
        /// Optinal ORDER BY column for the EduOffer listing
        /// </summary>
        [NotViewEquatable]
        public int? Weight
        {
            get { return _weight; }
            set
            {
                if (_weight != value)
                {
                    ChangeDetected();
                    _weight = value;
                }
            }
        }

        public EduOfferModel()
        {
            // Setting IsMandatory through the property flags a local change when Voluntary differs
            // from the field's default. The versioned constructor does not set IsMandatory.
            IsMandatory = MandatorySelection.Voluntary;
            ItemType = ItemType.EduOffer;
        }

        public EduOfferModel(int version)
            : base(version)
        {
            ItemType = ItemType.EduOffer;
        }


        private bool SaveAssignedModules(EduOfferModel originalModel, AppUser currentUser)
        {
            // A null original model or dictionary counts as an empty list, so a first save treats
            // every current module as added.
            var originalIds = originalModel?.ModulesAssigned?.Keys?.ToList() ?? new List<Guid>();
            var currentIds = ModulesAssigned?.Keys?.ToList() ?? new List<Guid>();

            // The comparison is ordered: original [A,B] against current [B,A] is unequal, so a
            // pure reorder is still saved.
            bool sequenceEqual = originalIds.SequenceEqual(currentIds); // without re-ordering
            if (sequenceEqual) return false;

            // The full current list of Guids is sent, not just the differences. Any non-zero
            // return code is logged and thrown, which stops the rest of the save.
            var addedOrDeleted = BOEduOffer.Instance.ApplySeminarsToEduOffer(Id.ToString(), currentIds);
            if (addedOrDeleted != 0)
            {
                Log.Warn($"ApplySeminarsToEduOffer failed with code {addedOrDeleted} for EduOffer {Id}");
                throw new Exception($"ApplySeminarsToEduOffer failed with code {addedOrDeleted} for EduOffer {Id}");
            }

            // Added holds current entries whose key was not in the original, and removed holds the
            // reverse. Example: original {A:"Math"}, current {A:"Math",B:"Art"} gives "Assigned
            // module(s): Art. In eduOffer T." When both lists are empty, "Modules reordered." is
            // logged.
            var addedModules = String.Join(", ", ModulesAssigned.Where(kvp => !originalIds.Contains(kvp.Key)).Select(kvp => kvp.Value));
            var removedModules = String.Join(", ", (originalModel?.ModulesAssigned ?? new Dictionary<Guid, string> { }).Where(kvp => !currentIds.Contains(kvp.Key)).Select(kvp => kvp.Value));

            currentUser.LogAction(EnumAction.ActAssignModuleToEduOffers,
                String.Format((addedModules != "" ? "Assigned module(s): {0}. " : "") +
                            (removedModules != "" ? "Removed module(s): {1}. " : "") +
                            ((addedModules == "" && removedModules == "") ? "Modules reordered. " : "") +
                            "In eduOffer {2}.", addedModules, removedModules, Title),
                0, Id);

            return true;
        }

        /// <remarks>
        /// With ApplyTargetGroupsToCurriculum there are potentially two RPC calls to the stored procedures (remove tgs and/or add tgs).
        /// </remarks>
        private bool SaveAssignedTargetGroups(EduOfferModel originalModel, AppUser currentUser)
        {
            var originalIds = originalModel?.TargetGroupsAssigned?.Keys?.ToList() ?? new List<int>();
            var currentIds = TargetGroupsAssigned?.Keys?.ToList() ?? new List<int>();

            // As with modules, a reorder of the same ids counts as a change and goes on to the
            // database call.
            bool sequenceEqual = originalIds.SequenceEqual(currentIds); // without re-ordering
            if (sequenceEqual) return false;

            var addedTargetGroupNames = String.Join(", ", TargetGroupsAssigned.Where(kvp => !originalIds.Contains(kvp.Key)).Select(kvp => kvp.Value));
            var removedTargetGroupNames = String.Join(", ", (originalModel?.TargetGroupsAssigned ?? new Dictionary<int, string> { }).Where(kvp => !currentIds.Contains(kvp.Key)).Select(kvp => kvp.Value));

            var addedTargetGroupIds = TargetGroupsAssigned.Where(kvp => !originalIds.Contains(kvp.Key)).ToList();
            var removedTargetGroupIds = (originalModel?.TargetGroupsAssigned ?? new Dictionary<int, string> { }).Where(kvp => !currentIds.Contains(kvp.Key)).ToList();

            // Only the differences are sent, as comma-joined ids. Original [1,2] and current [2,3]
            // send removed "1" and added "3". A reorder alone sends two empty strings.
            var added = BOTargetGroup.ApplyTargetGroupsToCurriculum(Id.Value.ToString(), string.Join(",", removedTargetGroupIds.Select(kvp => kvp.Key)), string.Join(",", addedTargetGroupIds.Select(kvp => kvp.Key)));

            // 0 is success; 1 and 2 report an invalid target-group or offer id; any other code is
            // reported generically. Every non-zero code throws, so the action log below is
            // skipped.
            switch (added)
            {
                case 0:
                    Log.Info(currentUser.ResourceString(":MsgEduOfferTargetGroup"));
                    break;
                case 1:
                    Log.Warn(currentUser.ResourceString(":TarGrpIdInvalid"));
                    throw new Exception(currentUser.ResourceString(":TarGrpIdInvalid"));
                case 2:
                    Log.Warn(currentUser.ResourceString(":EduOfferIdInvalid"));
                    throw new Exception(currentUser.ResourceString(":EduOfferIdInvalid"));
                default:
                    Log.Warn(currentUser.ResourceString("ErrorSP") +
                             "\r\n\r\nBOTargetGroup.ApplyTargetGroupsToCurriculum returned:" + added);
                    throw new Exception("BOTargetGroup.ApplyTargetGroupsToCurriculum returned:" + added);
            }

            var eduoffer = BOEduOffer.Instance.SelectByID(Id.Value.ToString(), currentUser.UserId);
            // The log text uses the "title" column re-read from the database, not the Title
            // property.
            var title = eduoffer["title"].ToString();

            currentUser.LogAction(EnumAction.ActAssignEduOfferToTargetGroup,
                String.Format((addedTargetGroupIds.Any() ? "Assigned target group(s): {0}. " : "") +
                            (removedTargetGroupIds.Any() ? "Removed target group(s): {1}. " : "") +
                            "In eduOffer {2}.", String.Join(", ", addedTargetGroupIds.Select(kvp => kvp.Value)), String.Join(",", removedTargetGroupIds.Select(kvp => kvp.Value)), title),
                0, CommonHelper.GetGuid(Id));

            return true;
        }


        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Without an Id nothing is read, but the mandator override below still runs.
            if (Id.HasValue)
            {
                var eduOffer = ((IEduOfferData)BOEduOffer.Instance).GetEduOffer(Id.Value, currentUser, Version);
                if (eduOffer == null)
                {
                    Log.WarnFormat("Failed to retrieve EduOFfer for Id '{0}' when calling LoadFromDatabase.",
                        Id.Value);
                    return;
                }
                // These go through the setters, so values that differ from the current fields flag
                // a local change.
                SortOrder = eduOffer.SortOrder;
                IsMandatory = eduOffer.IsMandatory;
                Weight = eduOffer.Weight;
                MandatorId = eduOffer.MandatorId;

                var tableResultForModules = BOEduOffer.Instance.GetEduOfferModules(
                    currentUser.MandantId, Id.Value.ToString(), currentUser.UserId, null, true, false);
                if (tableResultForModules != null)
                {
                    var modulesAssigned = tableResultForModules
                        .AsEnumerable()
                        .Where(r => DbUtil.GetColumnValue(r, "Applied", 0) == 1)
                        .ToList();
                    ModulesAssigned = modulesAssigned.ToDictionary(r => r.Field<Guid>("SeminarGuid"), r => r.Field<string>("title"));
                }

                var tableResultForTargetGroups = BOTargetGroup.SelectByEduOfferID(Id.Value.ToString(), 
                    true, currentUser, false);
                if (tableResultForTargetGroups != null)
                {
                    var targetGroupsAssigned = tableResultForTargetGroups.AsEnumerable().ToList();
                    // All target group rows are kept; a repeated id makes ToDictionary throw.
                    TargetGroupsAssigned = targetGroupsAssigned.ToDictionary(r => r.Field<int>("id"), r => r.Field<string>("title"));
                }
                base.LoadDataFromDatabase(currentUser);
            }
            // Runs even when nothing was loaded, so a new offer already shows Mandatory for a
            // mandator that does not allow optional offers.
            OverridePropertiesWithMandatorConfig(currentUser);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Recorded before Id is assigned below, because that assignment would make every offer
            // look existing.
            var resourceCreateorChange = (!Id.HasValue);
            // Applied before saving so the stored value follows the mandator setting.
            OverridePropertiesWithMandatorConfig(currentUser);
            string messageFormatString;
            EnumAction eventCode;
            if (resourceCreateorChange)
            {
                // The message is already formatted with Title; the String.Format at the end
                // receives it as its format string.
                messageFormatString = string.Format("EduOffer '{0}' created", Title);
                eventCode = EnumAction.ActNewEduOffer;
                Id = Guid.NewGuid();
                // A new offer belongs to the current user's mandator.
                MandatorId = currentUser.MandantId;
            }
            else
            {
                messageFormatString = string.Format("EduOffer '{0}' changed", Title);
                eventCode = EnumAction.ActEditEduOffer;
            }

            bool hasChanged = SaveContactInfo(currentUser.MandantId);

            // The as-cast yields null when the original is missing or of another type. Both
            // assignment savers treat null as having no prior assignments.
            var originalModel = _originalModel as EduOfferModel;

            var versioningCoordinator = new EduOffersVersioningCoordinator(
                BOEduOffer.Instance, ItemData, new DbAuthorizationData(), new VersionCommitManager(new DbVersionData()));
            Result<bool> modelVersionChanged = versioningCoordinator.SaveVersion(
                originalModel, this, currentUser.Mandator.Id, currentUser.UserId, false);
            if (modelVersionChanged.Failure)
            {
                // The coordinator's error text is included in the exception, and the remaining
                // steps do not run.
                throw new Exception("Error saving the version details for EduOfferModel. " 
                    + modelVersionChanged.Error);
            }
            hasChanged |= modelVersionChanged.Value;

            hasChanged |= SaveEduCatalogAvailableForTargetGroupsAndOrgUnits();

            // Modules are saved before target groups, and either one throws on a failed database
            // call.
            hasChanged |= SaveAssignedModules(originalModel, currentUser);
            hasChanged |= SaveAssignedTargetGroups(originalModel, currentUser);

            if (hasChanged)
                currentUser.LogAction(eventCode, String.Format(messageFormatString, Title), 0, Id);
        }

        public bool IsMandatorConfigForcingMandatoryFlag(AppUser currentUser)
        {
            // Forcing applies whenever FeatureOptionalEduOffers is off.
            if (currentUser.Mandator.FeatureOptionalEduOffers) // config allows the use of Voluntary eduoffers
                return false;

            return true; // config forces all eduoffers as mandatory because of the setting FeatureOptionalEduOffers

        }

        /// <summary>
        /// Call from SaveDataToDatabase and models that ToString() on the client-side binding
        /// will show the overridden label of the MandatorySelection also on the client.
        /// </summary>
        public void OverridePropertiesWithMandatorConfig(AppUser currentUser)
        {
            // Only Voluntary is upgraded; other values are left as they are. The setter marks the
            // model as changed.
            if (IsMandatory == MandatorySelection.Voluntary &&
                IsMandatorConfigForcingMandatoryFlag(currentUser))
            {
                IsMandatory = MandatorySelection.Mandatory;
                _isMandatoryChangedByConfig = true;
            }
        }
    }
}
