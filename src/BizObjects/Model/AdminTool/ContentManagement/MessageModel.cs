/*
 * Holds an admin-editable message: its type, dependency type, validity window, image file id,
 * assigned target group ids, and titles, headlines and bodies keyed by language id. Loading
 * fetches the non-localized message and maps it onto this instance. It then fills the three
 * localized dictionaries from the resource ids that mapping set, and finally the target groups.
 * Saving creates the message when Id has no value, and otherwise updates it only when the view
 * comparer finds it differs from _originalModel, logging the action either way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    public class MessageModel : AbstractModelBase<Guid>, IImagedModel
    {
        /// <summary>
        /// Stays none until a load maps a stored type or a caller sets one.
        /// </summary>
        private BOMessages.MessageTypeId _messageType = BOMessages.MessageTypeId.none;
        public BOMessages.MessageTypeId MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        private BODependencies.DependencyTypeId _dependencyType;
        public BODependencies.DependencyTypeId DependencyType
        {
            get { return _dependencyType; }
            set { _dependencyType = value; }
        }

        public Guid? LocalizedTitleId { get; set; }

        /// <summary>
        /// Keyed by language id and filled by LoadDataFromDatabase from the resources of
        /// LocalizedTitleId; the getter hands out this same instance, so callers edit it in place.
        /// </summary>
        private readonly Dictionary<int, string> _localizedTitles = new Dictionary<int, string>();
        public Dictionary<int, string> LocalizedTitles
        {
            get { return _localizedTitles; }
        }

        public Guid? LocalizedHeadlineId { get; set; }

        private readonly Dictionary<int, string> _localizedHeadlines = new Dictionary<int, string>();
        public Dictionary<int, string> LocalizedHeadlines
        {
            get { return _localizedHeadlines; }
        }

        public Guid? LocalizedBodyId { get; set; }

        private readonly Dictionary<int, string> _localizedBodies = new Dictionary<int, string>();
        public Dictionary<int, string> LocalizedBodies
        {
            get { return _localizedBodies; }
        }

        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }

        private readonly List<int> _assignedTargetGroups = new List<int>();
        public List<int> AssignedTargetGroups
        {
            get { return _assignedTargetGroups; }
        }

        #region IImagedModel
        public Guid? ImageFileId { get; set; }
        #endregion

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Guid.Empty is rejected as well as null, since neither identifies a stored message.
            if (!Id.HasValue || Id.Value == Guid.Empty)
                throw new InvalidOperationException("Can't call LoadDataFromDatabase when Id is null or Guid.Empty.");

            var bo = new BOMessages();
            var messageResult = bo.GetMessageNonLocalized(Id.Value);
            // A failed fetch or mapping returns without throwing, leaving the localized
            // dictionaries and target groups unfilled.
            if (messageResult.Failure)
                return;

            var mapResult = MessageMapper.MapDtoToView(messageResult.Value, this);
            if (mapResult.Failure)
                return;

            // The resource ids used here are set by the mapping above, so these calls must follow
            // it; each text goes in under its Language_id, and Dictionary.Add throws if that
            // language id is already present.
            bo.GetResources(LocalizedTitleId)
                .OnSuccess(resources => resources.ForEach(resource => _localizedTitles.Add(resource.Language_id, resource.Text)));
            bo.GetResources(LocalizedHeadlineId)
                .OnSuccess(resources => resources.ForEach(resource => _localizedHeadlines.Add(resource.Language_id, resource.Text)));
            bo.GetResources(LocalizedBodyId)
                .OnSuccess(resources => resources.ForEach(resource => _localizedBodies.Add(resource.Language_id, resource.Text)));

            // Target group ids are appended to whatever the list already holds.
            bo.GetAssignedTargetGroups(Id.Value)
              .OnSuccess(assignedTargetGroups => _assignedTargetGroups.AddRange(assignedTargetGroups));
        }

        public override void Save(AppUser currentUser)
        {
            SaveDataToDatabase(currentUser);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            var bo = new BOMessages();
            // The log text is the first non-empty value the dictionary enumerates; an empty
            // dictionary, or one whose values are all null or empty, logs an empty string.
            string logHeadline = LocalizedHeadlines.Any(h => !string.IsNullOrEmpty(h.Value)) ? LocalizedHeadlines.First(h => !string.IsNullOrEmpty(h.Value)).Value : string.Empty;
            string logTitle = LocalizedTitles.Any(h => !string.IsNullOrEmpty(h.Value)) ? LocalizedTitles.First(h => !string.IsNullOrEmpty(h.Value)).Value : string.Empty;

            // Only a missing Id counts as new; an Id of Guid.Empty takes the update path.
            if (!Id.HasValue)
            {
                // The returned id is stored on the model before the log call, so the log entry
                // carries the new Id.
                var newResult = bo.New(this, currentUser.UserId)
                    .OnSuccess(id => Id = id)
                    .OnSuccess(() => currentUser.LogAction(EnumAction.ActNewNews, string.Format("News headline = '{0}', title = '{1}'", logHeadline, logTitle), 0, Id));
                if (newResult.Failure)
                    throw new InvalidOperationException("Creating the message failed.");
            }
            else
            {
                // An unchanged message skips both the database write and the log entry.
                if (MessageComparer.ViewComparer.Equals(_originalModel as MessageModel, this) == false)
                {
                    // The updated message is mapped back onto this instance, so values returned by
                    // the update replace local ones.
                    var updateResult = bo.Update(this, currentUser.UserId)
                        .OnSuccess(msg => MessageMapper.MapDtoToView(msg, this))
                        .OnSuccess(() => currentUser.LogAction(EnumAction.ActEditNews, string.Format("News headline = '{0}', title = '{1}'", logHeadline, logTitle), 0, Id));
                    if (updateResult.Failure)
                        throw new InvalidOperationException("Updating the message failed.");
                }
            }
        }

        public List<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext context, Mandator mandator)
        {
            var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

            // Fails when there are no titles or every title is null, empty or whitespace, e.g. {1:
            // " ", 2: ""} yields one error while a single non-blank title passes; headlines and
            // bodies are not checked.
            if (LocalizedTitles.Count == 0
                || LocalizedTitles.Values.All(string.IsNullOrWhiteSpace))
            {
                validationResults.Add(
                    new ValidationResult((mandator.ResourceString("AdminTool.General.Error.TitleNotEmptyMessage")), new[] { (mandator.ResourceString("AdminTool.General.Caption.Title")) }));
            }
            return validationResults;
        }
    }
}
