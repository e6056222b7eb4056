/*
 * Holds one rating category for the admin tool: titles, learner titles and descriptions keyed by
 * language id, the linked item types, a comment flag, a sort order and audit fields.
 * LoadDataFromDatabase fetches the category through BORating, maps it onto this instance with
 * RatingCategoryMapper, fills the three dictionaries from the resource ids that mapping set, and
 * appends the item types. SaveDataToDatabase creates the category when Id is empty. Otherwise it
 * updates the category only when RatingCategoryComparer.ViewComparer finds it different from
 * _originalModel, and it throws when either call fails. Validate requires at least one non-empty
 * title.
 */
namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.InteropServices;

    using Veldabex.BizObjects.Comparers;
    using Veldabex.BizObjects.DataAccess;
    using Veldabex.BizObjects.Mapper.DTO;
    using Veldabex.Core;
    using Veldabex.Core.Enums;
    using Veldabex.Web.Model.AdminTool;

    /// <summary>
    /// Rating categories (Bewertungskategorien)
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class RatingCategoryModel : AbstractModelBase<Guid>
    {

        /// <summary>
        /// Keyed by language id. The dictionaries are readonly and exposed without a setter, so
        /// callers edit them in place rather than replacing them.
        /// </summary>
        private readonly Dictionary<int, string> _localizedTitles = new Dictionary<int, string>();

        private readonly Dictionary<int, string> _localizedTitlesForLearners = new Dictionary<int, string>();

        private readonly Dictionary<int, string> _localizedDescriptions = new Dictionary<int, string>();

        private readonly List<ItemType> _itemTypes = new();

        [NotViewEquatable]
        public Guid MandatorId { get; set; }

        /// <summary>
        /// Id of localized title.
        /// </summary>
        public Guid? LocalizedTitleId { get; set; }

        /// <summary>
        /// All localized titles.
        /// </summary>
        public Dictionary<int, string> LocalizedTitles => _localizedTitles;

        /// <summary>
        /// Id of localized title for learners.
        /// </summary>
        public Guid? LocalizedTitleForLearnersId { get; set; }

        /// <summary>
        /// All localized titles for learners.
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
        /// LoadDataFromDatabase fills this with AddRange, so loading adds to whatever the list
        /// already holds.
        /// </summary>
        public List<ItemType> ItemTypes => _itemTypes;

        /// <summary>
        /// Gibt an, ob zu dieser Bewertungskategorie ein Kommentar abgegeben werden kann?
        /// </summary>
        public bool IsCommentPossible { get; set; }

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

        [NotViewEquatable]
        public ModifiedData ModifiedData
        {
            get
            {
                // Only the created and modified values are copied; the user ids and the deleted
                // fields stay as EmptyData provides them.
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

            var boRating = new BORating();

            var queryRatingResult = boRating.GetRatingCategoryNonLocalized(Id.Value);

            // A failed query or mapping returns quietly, leaving the dictionaries and item types
            // as they were.
            if (queryRatingResult.Failure)
            {
                return;
            }

            if (RatingCategoryMapper.MapDtoToView(queryRatingResult.Value, this).Failure)
            {
                return;
            }

            // The resource ids come from the mapping above, so these lookups must follow it.
            // Dictionary.Add throws on a repeated language id, so the dictionaries must start
            // empty.
            boRating.GetResources(LocalizedTitleId)
                .OnSuccess(resources =>
                    resources.ForEach(resource => _localizedTitles.Add(resource.Language_id, resource.Text)));
            boRating.GetResources(LocalizedTitleForLearnersId)
                .OnSuccess(resources =>
                    resources.ForEach(resource => _localizedTitlesForLearners.Add(resource.Language_id, resource.Text)));
            boRating.GetResources(LocalizedDescriptionId)
                .OnSuccess(resources =>
                    resources.ForEach(resource => _localizedDescriptions.Add(resource.Language_id, resource.Text)));
            boRating.GetItemTypes(Id.Value)
                .OnSuccess(itemTypes => _itemTypes.AddRange(itemTypes));
        }

        /// <summary>
        /// Sends every save straight into SaveDataToDatabase with the current user.
        /// </summary>
        public override void Save(AppUser currentUser)
        {
            SaveDataToDatabase(currentUser);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            IRatingData boRating = new BORating();
            // Log text is the first non-empty title the dictionary enumerates, or an empty string;
            // for titles {1: "", 2: "Safety"} it is "Safety".
            var logTitle = LocalizedTitles.Any(t => !string.IsNullOrEmpty(t.Value)) ? LocalizedTitles.First(t => !string.IsNullOrEmpty(t.Value)).Value: string.Empty;

            // The OnSuccess steps run in order and only while the result succeeds; the new id is
            // stored in Id before the log entry, so the log records it.
            if (!Id.HasValue)
            {
                // This is a new RatingCategory
                var createResult = boRating.New(this,
                        currentUser.UserId,
                        currentUser.Mandator.TrainingsMultiMandator,
                        currentUser.VeldabexSettings.AdminTool.DefaultValues.RatingCategory.ExcludeNewRatingCategoryFromRelatedItems)
                    .OnSuccess(id => Id = id)
                    .OnSuccess(() => currentUser.LogAction(EnumAction.ActNewRatingCategory, $"Rating Category title = '{logTitle}'", 0, Id));
                if (createResult.Failure)
                {
                    throw new InvalidOperationException("Could not create the rating category.");
                }
            }
            else
            {
                var originalModel = _originalModel as RatingCategoryModel;
                // When the view comparer finds no difference from the loaded copy, nothing is
                // written or logged.
                if (!RatingCategoryComparer.ViewComparer.Equals(originalModel, this))
                {
                    // The DTO returned by the update is mapped back onto this instance before
                    // logging, so values set during storage replace the edited ones.
                    var updateResult = boRating.Update(this, currentUser.UserId)
                        .OnSuccess(msg => RatingCategoryMapper.MapDtoToView(msg, this))
                        .OnSuccess(() => currentUser.LogAction(EnumAction.ActEditRatingCategory, $"Rating Category title = '{logTitle}'", 0, Id));
                    if (updateResult.Failure)
                    {
                        throw new InvalidOperationException("Could not update the rating category.");
                    }
                }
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

            // no Title?
            if (LocalizedTitles.Count == 0 || LocalizedTitles.Values.All(string.IsNullOrEmpty))
            {
                // A title made only of spaces passes, because the check uses IsNullOrEmpty; the
                // error is attached to the localized Title caption.
                result.Add(new ValidationResult(mandator.ResourceString("AdminTool.General.Error.TitleNotEmptyMessage"),
                    new[] { mandator.ResourceString("AdminTool.General.Caption.Title") }));
            }

            return result;
        }
    }
}
