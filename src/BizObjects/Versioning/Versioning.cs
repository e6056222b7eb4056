/*
 * Holds the shared versioning machinery and the video-specific entities. Each entity compares an
 * original and a modified state and, when they differ, writes a temporary version through its data
 * layer. It also describes its table in a VersionCommitInfo and registers an undo delegate with
 * VersionCommitManager. The manager keeps those undos and any post-commit actions; CommitVersion
 * asks the version store to commit all described tables under one ID, then runs the post-commit
 * actions. Any failure runs every undo. VideoVersioningCoordinator wires the video entities to one
 * manager, runs them in order and commits only when one of them reported a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Versioning
{
    /// <summary>
    /// Versions the list of target-group IDs excluded from recertification for one item.
    /// </summary>
    [ComVisible(true)]
    public class RecertificationExcludedTargetGroupsVersionEntity : IVersionEntity
    {
        private readonly IRecertificationExcludedTargetGroupsData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        /// <summary>
        /// Null when the caller has no original item; the save condition then requires a non-empty
        /// modified list.
        /// </summary>
        private readonly List<int> _originalList;
        private readonly List<int> _modifiedList;

        private readonly Guid _itemId;

        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

        public RecertificationExcludedTargetGroupsVersionEntity(
            IRecertificationExcludedTargetGroupsData dataAccess,
            VersionCommitManager commitManager,
            Guid itemId,
            List<int> originalList,
            List<int> modifiedList)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _itemId = itemId;
            _originalList = originalList;
            _modifiedList = modifiedList;

            // Keyed by the item_id column and flagged as a relation table; HasRelations starts
            // from the size of the modified list.
            _commitInfo = new VersionCommitInfo(
                "tblRecertificationExcludedTargetGroups",
                "item_id",
                isRelationTable: true,
                hasRelations: _modifiedList.Count > 0);
        }

        #region IVersionEntity Members

        public Result<bool> SaveVersionIfModified()
        {
            var itemId = _itemId;
            if (itemId == Guid.Empty)
            {
                throw new Exception("item must have a valid Id");
            }

            _commitInfo.HasRelations = _modifiedList.Count > 0;
            var listChanged = !ValueEquality.AreListsEqual(_originalList, _modifiedList, false);
            // Example: original null with an empty modified list skips the save; original [1,2]
            // against modified [1,3] saves when the lists compare unequal.
            if ((_originalList != null || _modifiedList.Count != 0) && listChanged)
            {
                var tempVersionResult = _dataAccess.CreateTempVersion(new Core.DTO.RecertificationExcludedTargetGroups()
                {
                    ItemId = itemId,
                    TargetGroupIds = _modifiedList
                });

                if (tempVersionResult.Failure)
                {
                    // Rolls back the temp versions that all entities registered on this manager
                    // before reporting the failure.
                    _commitManager.Rollback();
                    return Result.Fail(false, tempVersionResult.Error);
                }

                // Marks this table as holding a temp version for the coming commit.
                _commitInfo.HasTempVersions = true;
                // The undo captures the created result, so it removes exactly that version by item
                // ID and version number.
                _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(tempVersionResult.Value.ItemId, tempVersionResult.Value.Version));

                return Result.Ok(true);
            }

            return Result.Ok(false);
        }

        #endregion
    }

    /// <summary>
    /// Describes one table taking part in a commit: its name, the column holding the ID the commit
    /// is keyed by, whether it is a relation table, whether it currently has rows and whether a
    /// temp version was written.
    /// </summary>
    [ComVisible(true)]
    public class VersionCommitInfo
    {
        private string _tableName;
        private string _tableIdentifier;
        private bool _isRelationTable;
        private bool _hasRelations;
        private bool _hasTempVersions;

        public string TableName { get { return _tableName; } }
        public string TableIdentifier { get { return _tableIdentifier; } }
        /// <summary>
        /// Settable because entities refresh it at save time, after construction.
        /// </summary>
        public bool HasRelations { get { return _hasRelations; } set { _hasRelations = value; } }
        public bool HasTempVersions { get { return _hasTempVersions; } set { _hasTempVersions = value; } }
        public bool IsRelationTable { get { return _isRelationTable; } set { _isRelationTable = value; } }

        public VersionCommitInfo(
            string tableName,
            string tableIdentifier,
            bool isRelationTable = false,
            bool hasRelations = false,
            bool hasTempVersions = false)
        {
            _tableName = tableName;
            _tableIdentifier = tableIdentifier;
            _isRelationTable = isRelationTable;
            _hasRelations = hasRelations;
            _hasTempVersions = hasTempVersions;
        }
    }

    /// <summary>
    /// Shared by every entity in one save, so all their undo delegates land in one list; both
    /// Rollback and a successful CommitVersion clear that list.
    /// </summary>
    [ComVisible(true)]
    public class VersionCommitManager
    {
        private readonly IVersionData _versionDataStore;
        /// <summary>
        /// Pairs each undo delegate with the table name it was registered under; Rollback runs only
        /// the delegates.
        /// </summary>
        private readonly List<KeyValuePair<string, Func<bool>>> _rollbackActions = new List<KeyValuePair<string, Func<bool>>>();
        /// <summary>
        /// Run in registration order after a successful store commit; a failing one triggers a
        /// rollback.
        /// </summary>
        private List<Func<Result>> _postCommitActions = new List<Func<Result>>();

        public VersionCommitManager(IVersionData versionDataStore)
        {
            this._versionDataStore = versionDataStore;
        }

        public void AddRollback(string mainTableName, Func<bool> rollbackAction)
        {
            _rollbackActions.Add(new KeyValuePair<string, Func<bool>>(mainTableName, rollbackAction));
        }

        public void AddPostCommitAction(Func<Result> postCommitAction)
        {
            _postCommitActions.Add(postCommitAction);
        }

        /// <summary>
        /// Runs every registered undo in registration order, even after one fails. Calling the
        /// action before the &amp;&amp; keeps short-circuiting from skipping any delegate. Example:
        /// results true, false, true give false, and the list is cleared afterwards whatever the
        /// outcome.
        /// </summary>
        public bool Rollback()
        {
            var success = true;
            foreach (var rollbackAction in _rollbackActions.Select(kvp => kvp.Value))
            {
                success = rollbackAction() && success;
            }

            _rollbackActions.Clear();

            return success;
        }

        /// <summary>
        /// Commits all listed tables under one ID through the version store, then runs the
        /// post-commit actions; each failure message says whether the compensating rollback
        /// succeeded.
        /// </summary>
        public Result CommitVersion(Guid id, List<VersionCommitInfo> commitInfo)
        {
            var saveResult = _versionDataStore.CommitVersion(id, commitInfo);

            if (saveResult.Failure)
            {
                return Rollback()
                    ? Result.Fail("Version creation failed, but rollback was successful.")
                    : Result.Fail("Version creation AND rollback failed!");
            }

            // Select is lazy, so each action runs only when reached; the first failure stops the
            // loop, and later actions never run.
            foreach (var actionResult in _postCommitActions.Select(action => action()))
            {
                if (actionResult.Failure)
                {
                    return Rollback()
                        ? Result.Fail<string>("Version creation succeeded but a post commit action failed.  Version rollback was successful.  The post commit action error is:\r\n{0}", actionResult.Error)
                        : Result.Fail<string>("Version creation succeeded but post commit action failed and then version rollback failed!  The post commit action error is:\r\n{0}", actionResult.Error);
                }
            }


            // The undo delegates are dropped only after the store commit and every post-commit
            // action succeed, so the committed temp versions can no longer be removed through this
            // manager.
            _rollbackActions.Clear();

            return Result.Ok();
        }
    }

    /// <summary>
    /// Versions a video's own record; both view models are mapped to video DTOs with the mandator
    /// ID and compared.
    /// </summary>
    [ComVisible(true)]
    public class VideoVersionEntity : IVersionEntity
    {
        private readonly IVideoData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly VideoModel _originalModel;
        private readonly VideoModel _modifiedModel;
        private readonly Guid _mandatorId;

        private VersionCommitInfo _commitInfo;

        public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

        public VideoVersionEntity(
            IVideoData dataAccess,
            VersionCommitManager commitManager,
            VideoModel originalModel,
            VideoModel modifiedModel,
            Guid mandatorId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;

            // Uses the tblVideos table with its id column and declares no relations.
            _commitInfo = new VersionCommitInfo(
                "tblVideos",
                "id",
                hasRelations: false);
        }
        #region IVersionEntity Members

        public Result<bool> SaveVersionIfModified()
        {
            // Id is nullable, and both null and Guid.Empty are rejected by throwing.
            if (_modifiedModel.Id == null || _modifiedModel.Id == Guid.Empty)
            {
                throw new Exception("modifiedModel must have a valid Id");
            }

            Result<Core.DTO.Video> videoVersionResult;
            var isNewVideo = _originalModel == null;

            // A failed mapping throws rather than returning a failed Result.
            var mappingResult = VideoMapper.MapViewToDto(_modifiedModel, _mandatorId);

            if (mappingResult.Failure)
            {
                throw new Exception("Failed to map modified video model.");
            }

            var modifiedDto = mappingResult.Value;

            // Left null for a new video, so the comparer gets null as the original.
            Core.DTO.Video originalDto = null;

            if (!isNewVideo)
            {
                var originalMappingResult = VideoMapper.MapViewToDto(_originalModel, _mandatorId);

                if (originalMappingResult.Failure)
                {
                    throw new Exception("Failed to map original model.");
                }

                originalDto = originalMappingResult.Value;
            }

            var dataIsModified = !VideoComparer.DataComparer.Equals(originalDto, modifiedDto);


            // Example: with no original video the save happens regardless of the comparison; with
            // an original, only unequal DTOs are saved.
            if (isNewVideo || dataIsModified)
            {
                videoVersionResult = _dataAccess.CreateTempVersion(modifiedDto);

                if (videoVersionResult.Failure)
                {
                    // Rolls back every temp version registered so far on the shared manager, not
                    // only this entity's.
                    _commitManager.Rollback();
                }
                else
                {
                    // The undo removes the temp video version by the ID and version number
                    // returned from CreateTempVersion.
                    _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(videoVersionResult.Value.Id, videoVersionResult.Value.Version));
                }

                if (videoVersionResult.Failure)
                {
                    // The data layer's error is appended directly after the fixed text.
                    return Result.Fail(false, "Failed to save video version" + videoVersionResult.Error);
                }
            }

            // True whenever a temp version was written, which tells the coordinator to commit.
            return Result.Ok(isNewVideo || dataIsModified);
        }

        #endregion
    }

    /// <summary>
    /// Drives four entities to one committed version keyed by the video ID: item, video,
    /// recertification exclusions and organisational-unit permissions, in that order.
    /// </summary>
    [ComVisible(true)]
    public class VideoVersioningCoordinator : IVersioningCoordinator<VideoModel>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VideoVersioningCoordinator));

        private readonly IVideoData _videoDal;
        private readonly IItemData _itemDal;
        private readonly IRecertificationExcludedTargetGroupsData _recertificationExcludedTargetGroupsDal;
        private readonly IItemOUPermissionsData _itemOuPermissionsDal;
        private readonly VersionCommitManager _commitManager;
        private List<VersionCommitInfo> _commitInfo;
        private List<IVersionEntity> _versionEntities;

        public VideoVersioningCoordinator(
            IVideoData videoDal,
            IItemData itemDal,
            IRecertificationExcludedTargetGroupsData recertificationExcludedTargetGroupsDal,
            IItemOUPermissionsData itemOuPermissionsDal,
            VersionCommitManager commitManager)
        {
            _videoDal = videoDal;
            _itemDal = itemDal;
            _recertificationExcludedTargetGroupsDal = recertificationExcludedTargetGroupsDal;
            _itemOuPermissionsDal = itemOuPermissionsDal;
            _commitManager = commitManager;
            _commitInfo = new List<VersionCommitInfo>();
        }

        public Result<bool> SaveVersion(VideoModel originalModel, VideoModel modifiedModel, Guid mandatorId, int currentUserId, bool countAllTrainingTitlesForStatus = false)
        {
            if (modifiedModel.Id == null || modifiedModel.Id == Guid.Empty)
            {
                return Result.Fail(false, "modifiedModel must have a valid Id");
            }

            // The item and video entities get the full view models; the other two get the item ID
            // and the original and modified collections, with the originals null when there is no
            // original model.
            _versionEntities = new List<IVersionEntity>
            {
                new ItemVersionEntity(_itemDal,  _commitManager, originalModel, modifiedModel, mandatorId, currentUserId),
                new VideoVersionEntity(_videoDal, _commitManager, originalModel, modifiedModel, mandatorId),
            };

            _versionEntities.Add(new RecertificationExcludedTargetGroupsVersionEntity(
                _recertificationExcludedTargetGroupsDal,
                _commitManager,
                modifiedModel.Id.Value,
                originalModel?.RecertificationExcludedTargetGroups,
                modifiedModel.RecertificationExcludedTargetGroups));

            _versionEntities.Add(new ItemOUPermissionsVersionEntity(
                _itemOuPermissionsDal,
                _commitManager,
                modifiedModel.Id.Value,
                originalModel?.Authorization.OrganisationUnitsPermissions,
                modifiedModel.Authorization.OrganisationUnitsPermissions));

            var changesAreMade = false;

            // The first failing entity stops the loop; its error is logged, and the returned
            // message names its table.
            foreach (var versionEntity in _versionEntities)
            {
                var saveResult = versionEntity.SaveVersionIfModified();
                if (saveResult.Failure)
                {
                    Log.Error(saveResult.Error);
                    return Result.Fail(false, $"Failed to save {versionEntity.CommitInfo.TableName} version");
                }

                _commitInfo.Add(versionEntity.CommitInfo);
                // One true result is enough to require a commit covering every collected table.
                changesAreMade |= saveResult.Value;
            }

            if (changesAreMade)
            {
                // On failure CommitVersion has already run the manager's rollback, so only its
                // error is passed up.
                var commitResult = _commitManager.CommitVersion(modifiedModel.Id.Value, _commitInfo);

                if (commitResult.Failure)
                {
                    return Result.Fail(false, commitResult.Error);
                }
            }

            return Result.Ok(changesAreMade);
        }
    }
}
