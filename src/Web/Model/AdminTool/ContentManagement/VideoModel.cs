/*
 * Models a video item: its platform info, embedding code, completion threshold, duration, learning
 * objective and custom properties JSON. Loading runs the base item load, then copies one video
 * record into the fields. Saving writes contact info and excluded rating categories, then passes
 * the snapshot taken at initialization and the current state to a version coordinator. It then
 * saves catalog availability and, when the change flag is set, assignments. An action is logged
 * only if any of these steps reported a save.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video;
using Veldabex.BizObjects.Versioning;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    public class VideoModel : ItemModel, IContentVersionedModel
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VideoModel));

        private VideoPlatformTypeInfo _platformTypeInfo;
        private string _embeddingCode;
        private decimal _thresholdPercent;
        private int _durationSeconds;
        private string _learningObjective;
        private string _customPropertiesJson;
        private bool _ignoreItemRightCheck = false;

        /// <summary>
        /// The object initializer can set the private flag because it runs inside the class. The
        /// flag is later passed to BOVideos.SelectItem when loading, and data is fetched only when
        /// the load runs.
        /// </summary>
        public static VideoModel LearnerDesktopModel(Guid VideoId)
        {
            return new VideoModel
            {
                Id = VideoId,
                _ignoreItemRightCheck = true
            };
        }

        public VideoPlatformTypeInfo PlatformTypeInfo
        {
            get { return _platformTypeInfo; }
            set
            {
                // Only the same instance counts as unchanged; assigning an equal but distinct
                // object still raises the change flag.
                if (ReferenceEquals(value, _platformTypeInfo)) return; //skip the rest if no real change
                _platformTypeInfo = value;
                ChangeDetected();
            }
        }

        public string EmbeddingCode
        {
            get { return _embeddingCode; }
            // For strings, null to text and text to null both count as changes, while null to null
            // does not.
            set { _embeddingCode = TrackChange(value, _embeddingCode); }
        }

        public decimal ThresholdPercent
        {
            get { return _thresholdPercent; }
            // Decimal equality ignores trailing zeros, so replacing 1.0 with 1.00 is not a change.
            set { _thresholdPercent = TrackChange(value, _thresholdPercent); }
        }

        public int DurationSeconds
        {
            get { return _durationSeconds; }
            set { _durationSeconds = TrackChange(value, _durationSeconds); }
        }

        public string CustomPropertiesJson
        {
            get { return _customPropertiesJson; }
            set { _customPropertiesJson = TrackChange(value, _customPropertiesJson); }
        }

        /// <summary>
        /// Gets the client-safe custom properties JSON (with credentials stripped).
        /// Use this when exposing video data to client-side code.
        /// </summary>
        [BizObjects.NotViewEquatable]
        public string ClientSafeCustomPropertiesJson => _platformTypeInfo.GetClientSafeCustomPropertiesJson(_customPropertiesJson);

        [Veldabex.BizObjects.NotViewEquatable]
        public string LearningObjective
        {
            get { return _learningObjective; } 
            set { _learningObjective = TrackChange(value, _learningObjective); }
        }

        #region Ctor

        public VideoModel() : base()
        {
            ItemType = ItemType.Video;
        }

        public VideoModel(int version) : base(version)
        {
            ItemType = ItemType.Video;
        }

        #endregion
        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // Returns before the base load, so a video without Id loads nothing at all.
            if (!Id.HasValue)
            {
                Log.Warn("LoadDataFromDatabase() called when Id is null");
                return;
            }

            base.LoadDataFromDatabase(currentUser);

            // Version is passed along, so a model built with a version number loads that version.
            var dbData = BOVideos.SelectItem(Id.Value, Version, currentUser, _ignoreItemRightCheck);

            if (dbData == null)
            {
                Log.WarnFormat("Failed to retrieve Video for Id '{0}' and user Id {1} when calling LoadFromDatabase.", Id.Value, currentUser.UserId);
                return;
            }

            // Fields are assigned directly, bypassing the setters, so loading itself does not
            // raise the change flag.
            _platformTypeInfo = dbData.PlatformTypeInfo;
            _embeddingCode = dbData.EmbeddingCode;
            _thresholdPercent = dbData.ThresholdPercent;
            _durationSeconds = dbData.DurationSeconds;
            _learningObjective = dbData.LearningObjective;
            _customPropertiesJson = dbData.CustomPropertiesJson;
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            var _messageFormat = "Video '{0}' updated.";
            var action = EnumAction.ActEditVideo;

            if (currentUser == null)
            {
                throw new ArgumentNullException("currentUser");
            }

            var versionCoordinator = new VideoVersioningCoordinator(
                new DbVideoData(),
                ItemData,
                new BORecertificationExcludedTargetGroups(),
                new DbAuthorizationData(),
                new VersionCommitManager(new DbVersionData()));

            // Contact info is saved first, and its result becomes the starting value of the saved
            // flag.
            var wasSomethingSaved = SaveContactInfo(currentUser.MandantId);
            // The as cast yields null when no snapshot of type VideoModel exists, for example
            // before initialization.
            var oldModel = _originalModel as VideoModel; 

            if (!Id.HasValue)
            {
                _messageFormat = "Video '{0}' created.";
                action = EnumAction.ActEditVideo;
                // A new video gets its Guid here, before the version save, so the version
                // coordinator, the later steps and the log entry all use it.
                Id = Guid.NewGuid();
            }

            SaveExcludedRatingCategories();
            var updateCreditPoints = versionCoordinator.SaveVersion(
                oldModel,
                this,
                currentUser.Mandator.Id,
                currentUser.UserId,
                false);

            // A failed version save throws, so catalog availability, assignments and logging are
            // skipped.
            if (updateCreditPoints.Failure)
            {
                throw new Exception("Error saving the version details for VideoModel");
            }

            // The non-short-circuit |= always runs the call on its right, so catalog availability
            // is saved whether or not earlier steps saved anything.
            wasSomethingSaved |= updateCreditPoints.Value;
            wasSomethingSaved |= SaveEduCatalogAvailableForTargetGroupsAndOrgUnits();

            // Assignments are written only when the change flag is set. A new video whose flag is
            // not set skips this step.
            if (base.HasChanged)
            {
                wasSomethingSaved |= SaveAssignments(currentUser);
            }

            if (wasSomethingSaved)
            {
                currentUser.LogAction(action, string.Format(_messageFormat, Title), 0, Id);
            }
        }

        public ItemContent PrepareItemContent(Guid mandatorId, string contentTypeFolder)
        {
            if (!Id.HasValue)
            {
                throw new ApplicationException("Item content cannot be prepared for a video with no Id.");
            }

            return new ItemContent
            {
                ItemId = Id.Value,
                MandatorId = mandatorId,
                ContentTypeFolder = contentTypeFolder
            };
        }

        /// <summary>
        /// PlatformTypeInfo must be set, since validation is delegated to it and a null value
        /// throws NullReferenceException.
        /// </summary>
        public IEnumerable<ValidationResult> ValidateVideoModel(ValidationContext validationContext, AppUser currentUser)
        {
            var validationResults = new List<ValidationResult>();

            validationResults.AddRange(PlatformTypeInfo.ValidateModel(this, currentUser.ResourceString));
            return validationResults;
        }
    }
}
