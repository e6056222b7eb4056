/*
 * Holds one topic area for the admin tool. Its data includes titles, learner titles and
 * descriptions keyed by language id, an image id, a tag, an optional contact, and the items and
 * curriculum education offers assigned to it, each paired with an int. LoadDataFromDatabase maps
 * the stored area through TopicAreaMapper, fills the dictionaries, loads the contact when
 * ContactId is set, and replaces both assignment lists for the current user's MandantId.
 * SaveDataToDatabase creates the area, or updates it when the view comparer sees a difference from
 * _originalModel, running SaveContactInfo inside that step. It then always writes the item
 * assignments, and writes curriculum offer assignments only when
 * IsAssignedCurriculumEduOffersChanged is set.
 */
namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.InteropServices;

    using Veldabex.BizObjects.Comparers;
    using Veldabex.BizObjects.Mapper.DTO;
    using Veldabex.Core;
    using Veldabex.Web.Model.AdminTool;

    /// <summary>
    /// Topic areas (Themenbereiche)
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class TopicAreaModel : AbstractModelBase<Guid>, IImagedModel,IModelWithContact
    {
        private readonly Dictionary<int, string> _localizedTitles = new Dictionary<int, string>();

        private readonly Dictionary<int, string> _localizedTitlesForLearners = new Dictionary<int, string>();

        private readonly Dictionary<int, string> _localizedDescriptions = new Dictionary<int, string>();

        /// <summary>
        /// These fields are not readonly because LoadDataFromDatabase replaces the lists outright;
        /// a reference taken from ItemsAssigned before a load keeps pointing at the old list.
        /// </summary>
        private List<KeyValuePair<Guid, int>> _itemsAssigned = new();

        private List<KeyValuePair<Guid, int>> _curriculumEduOffersAssigned = new();

        /// <summary>
        /// Starts as an empty contact so that ContactId can be read and set before any contact is
        /// loaded.
        /// </summary>
        private BOContacts.Contact _contactInformation = new();

        [NotViewEquatable]
        public Guid MandatorId { get; set; }

        /// <summary>
        /// Id of the image file as stored in database.
        /// </summary>
        public Guid? ImageFileId { get; set; }

        /// <summary>
        /// Id of localized title.
        /// </summary>
        public Guid? LocalizedTitleId { get; set; }

        /// <summary>
        /// All localized titles.
        /// </summary>
        public Dictionary<int, string> LocalizedTitles => _localizedTitles;

        /// <summary>
        /// Id of localized title.
        /// </summary>
        public Guid? LocalizedTitleForLearnersId { get; set; }

        /// <summary>
        /// All localized titles.
        /// </summary>
        public Dictionary<int, string> LocalizedTitlesForLearners => _localizedTitlesForLearners;

        /// <summary>
        /// Id of localized description.
        /// </summary>
        public Guid? LocalizedDescriptionId { get; set; }

        /// <summary>
        /// All localized descriptions.
        /// </summary>
        public Dictionary<int, string> LocalizedDescriptions => _localizedDescriptions;

        /// <summary>
        /// Stored inside the contact object rather than in its own field: assigning
        /// ContactInformation also changes ContactId, and ContactInformation must not be null when
        /// ContactId is used.
        /// </summary>
        public Guid? ContactId
        {
            get => _contactInformation.Id;
            set => _contactInformation.Id = value;
        }

        /// <summary>
        /// Contact information.
        /// </summary>
        public BOContacts.Contact ContactInformation
        {
            get => _contactInformation;
            set => _contactInformation = value;
        }

        /// <summary>
        /// Subject areatag
        /// </summary>
        public string Tag { get; set; }

        public bool IsLinkGenerated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the assigned CurriculumEduOffers that are not assigned to the current mandator have changed.
        /// </summary>
        [NotViewEquatable]
        public bool IsAssignedCurriculumEduOffersChanged { get; set; }

        /// <summary>
        /// Sortierreihenfolge in der Aufzählung
        /// </summary>
        public int SortOrder { get; set; }

        #region ModifiedData

        [NotViewEquatable]
        public DateTime? Created { get; set; }

        [NotViewEquatable]
        public string CreatedBy { get; set; }

        [NotViewEquatable]
        public int? CreatedByUserId { get; set; }

        [NotViewEquatable]
        public DateTime? Modified { get; set; }

        [NotViewEquatable]
        public string ModifiedBy { get; set; }

        [NotViewEquatable]
        public int? ModifiedByUserId { get; set; }

        [NotViewEquatable]
        public DateTime? Deleted { get; set; }

        [NotViewEquatable]
        public string DeletedBy { get; set; }

        [NotViewEquatable]
        public int? DeletedByUserId { get; set; }

        public List<KeyValuePair<Guid, int>> ItemsAssigned => _itemsAssigned;

        public List<KeyValuePair<Guid, int>> CurriculumEduOffersAssigned => _curriculumEduOffersAssigned;

        [NotViewEquatable]
        public ModifiedData ModifiedData
        {
            get
            {
                var modifiedData = ModifiedData.EmptyData;
                modifiedData.Created = Created;
                modifiedData.CreatedBy = CreatedBy;
                modifiedData.Modified = Modified;
                modifiedData.ModifiedBy = ModifiedBy;

                return modifiedData;
            }
        }

        #endregion //ModifiedData

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Guid.Empty is rejected as well as null.
            if (Id == null ||
                Id == Guid.Empty)
            {
                throw new InvalidOperationException("Can't call LoadDataFromDatabase when Id is null or Guid.Empty.");
            }

            var boTopic = new BOTopicArea();

            var queryTopicAreaResult = boTopic.GetTopicAreaNonLocalized(Id.Value);

            // On a failed query or mapping the method returns without loading resources, the
            // contact or the assignments.
            if (queryTopicAreaResult.Failure)
            {
                return;
            }

            if (TopicAreaMapper.MapDtoToView(queryTopicAreaResult.Value, this).Failure)
            {
                return;
            }

            // Each Add throws on a repeated language id, so the dictionaries must start empty.
            boTopic.GetResources(LocalizedTitleId)
                .OnSuccess(resources =>
                    resources.ForEach(resource => _localizedTitles.Add(resource.Language_id, resource.Text)));
            boTopic.GetResources(LocalizedTitleForLearnersId)
                .OnSuccess(resources =>
                    resources.ForEach(resource => _localizedTitlesForLearners.Add(resource.Language_id, resource.Text)));
            boTopic.GetResources(LocalizedDescriptionId)
                .OnSuccess(resources =>
                    resources.ForEach(resource => _localizedDescriptions.Add(resource.Language_id, resource.Text)));
            // The contact is fetched only when the mapping produced a ContactId; otherwise the
            // empty contact from the field initializer stays.
            if (ContactId.HasValue)
            {
                boTopic.GetContactInfo(ContactId)
                    .OnSuccess(contactInfo => this._contactInformation = contactInfo);
            }
            // Both lists are scoped to the current user's MandantId and replace the previous lists
            // instead of merging with them.
            this._itemsAssigned = BOTopicArea.GetTopicAreaItems(Id.Value, currentUser.MandantId);
            this._curriculumEduOffersAssigned = BOTopicArea.GetTopicAreaCurriculumEduOffers(Id.Value, currentUser.MandantId);
        }

        public override void Save(AppUser currentUser)
        {
            SaveDataToDatabase(currentUser);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            var boTopic = new BOTopicArea();
            // First non-empty title the dictionary enumerates, or an empty string, used only for
            // the log text.
            var logTitle = LocalizedTitles.Any(t => !string.IsNullOrEmpty(t.Value)) ? LocalizedTitles.First(t => !string.IsNullOrEmpty(t.Value)).Value: string.Empty;

            // For a new area the chain stores Id first, because SaveContactInfo passes Id as the
            // topic area of a newly created contact and the log entry records it. A step after a
            // failed one does not run, and a failure throws.
            if (!Id.HasValue)
            {
                // This is a new TopicArea
                var newResult = boTopic.New(this, currentUser.UserId, currentUser.Mandator.TrainingsMultiMandator)
                    .OnSuccess(id => Id = id)
                    .OnSuccess(() => SaveContactInfo(currentUser.MandantId))
                    .OnSuccess(() => currentUser.LogAction(EnumAction.ActNewTopicArea, $"Topic area title = '{logTitle}'", 0, Id));
                if (newResult.Failure)
                    throw new InvalidOperationException("Creating the topic area failed.");
            }
            else if (!TopicAreaComparer.ViewComparer.Equals(_originalModel as TopicAreaModel, this))
            {
                // SaveContactInfo runs only in this branch, after the DTO returned by Update has
                // been mapped back; when the comparer finds the area unchanged, contact data is
                // not saved.
                var updateResult = boTopic.Update(this, currentUser.UserId)
                    .OnSuccess(dto => TopicAreaMapper.MapDtoToView(dto, this))
                    .OnSuccess(() => SaveContactInfo(currentUser.MandantId))
                    .OnSuccess(() => currentUser.LogAction(EnumAction.ActEditTopicArea, $"Topic area title = '{logTitle}'", 0, Id));
                if (updateResult.Failure)
                    throw new InvalidOperationException("Updating the topic area failed.");
            }

            // Runs on every save, including an unchanged one; Id has a value here because both
            // branches above either had an Id or threw after a failed create.
            BOTopicArea.AssignItemsToTopicArea(Id.Value, ItemsAssigned, currentUser.MandantId);

            // The view comparer ignores this flag, so curriculum offer assignments are written
            // only when a caller sets it.
            if (IsAssignedCurriculumEduOffersChanged)
            {
                // Update the link between curriculum education offers and this topic area belonging to the current mandator (determined via current user being
                // that mandator the current user is the one being assigned to the curriculum education offer in the case of this topic area being
                // assigned to one).
                BOTopicArea.AssignCurriculumEduOffersToTopicArea(Id.Value, CurriculumEduOffersAssigned, currentUser.MandantId);
            }
        }

        /// <summary>
        /// Validiert das aktuelle Modell
        /// </summary>
        /// <param name="validationContext"></param>
        /// <param name="mandator">Der aktuelle Mandant</param>
        /// <returns></returns>
        public List<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
        {
            var result = new List<ValidationResult>();

            // A title made only of spaces passes, because the check uses IsNullOrEmpty.
            if (LocalizedTitles.Count == 0 || LocalizedTitles.Values.All(string.IsNullOrEmpty))
            {
                result.Add(new ValidationResult(mandator.ResourceString("AdminTool.General.Error.TitleNotEmptyMessage"),
                    new[] { mandator.ResourceString("AdminTool.General.Caption.Title") }));
            }

            if (!string.IsNullOrEmpty(Tag))
            {
                var boTopic = new BOTopicArea();
                // A new area has no Id yet, so Guid.Empty is passed in its place.
                var checkTagResult = boTopic.IsTagUnique(Id ?? Guid.Empty, Tag);

                // A failed uniqueness query is reported as a generic error on the Tag field; only
                // a successful false result gives the unique-tag message.
                if (checkTagResult.Failure)
                {
                    result.Add(new ValidationResult(mandator.ResourceString("ErrorPageIntro"),
                        new[] { mandator.ResourceString("AdminTool.General.Caption.Tag") }));
                }
                else if (!checkTagResult.Value)
                {
                    result.Add(new ValidationResult(mandator.ResourceString("AdminTool.General.Message.UniqueTag"), new[] { mandator.ResourceString("AdminTool.General.Caption.Tag") }));
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a new BOTopicArea for each call and returns its result unchanged; nothing is
        /// read from this model.
        /// </summary>
        public Result<BOContacts.Contact> GetContactInfo(Guid? contactId)
        {
            var bo = new BOTopicArea();
            return bo.GetContactInfo(contactId);
        }

        /// <summary>
        /// Compares the current contact with the one on _originalModel and takes at most one
        /// action, checked in this order: create, delete, update. Returns true when one was taken.
        /// Create passes Id as the topic area, so Id must already be set.
        /// </summary>
        public bool SaveContactInfo(Guid mandatorId)
        {
            var originalModel = _originalModel as TopicAreaModel;
            var isDataChanged = false;

            // A non-empty contact counts as new when there is no original model or the original's
            // contact was empty.
            if (!BOContacts.Contact.IsNullOrEmpty(ContactInformation) &&
                (originalModel == null || BOContacts.Contact.IsNullOrEmpty(originalModel.ContactInformation)))
            {
                // New contact information is set.
                BOContacts.CreateContact(mandatorId, ContactInformation, topicAreaId: Id);
                isDataChanged = true;
            }
            else if (originalModel != null && originalModel.ContactId.HasValue && BOContacts.Contact.IsNullOrEmpty(ContactInformation))
            {
                // Contact Information gets removed.
                BOContacts.DeleteVeldabexContactPhysical(originalModel.ContactId.Value);
                // Removal deletes the record under the original's ContactId, since the current
                // contact is empty.
                isDataChanged = true;
            }
            // Check whether contact information was changed.
            else if (originalModel != null && !ContactComparer.DataComparer.Equals(originalModel.ContactInformation, ContactInformation))
            {
                // Reached only when the contact was neither created nor cleared; it updates the
                // record under the current ContactId, so that id must have a value here.
                BOContacts.UpdateContact(ContactId.Value, ContactInformation);
                isDataChanged = true;
            }

            return isDataChanged;
        }
    }
}
