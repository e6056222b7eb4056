/*
 * Versions a theme in three parts: its structure rows, its theme record, and the item-level data
 * it shares with other content. Each entity compares an original and a modified state. It writes a
 * temporary version only when the two differ or no original exists, and it registers an undo with
 * the one VersionCommitManager they all share. ThemeVersioningCoordinator builds the entities in a
 * fixed order, runs each one's save and collects their commit info. When any entity reported a
 * change, it asks the manager to commit one version keyed by the theme ID; a failure along the way
 * rolls back the temp versions already written.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning.Themes
{
    /// <summary>
    /// Versions the structure rows of one theme; a null original means the theme is new, and the
    /// structure is then saved whatever the comparison says.
    /// </summary>
    [ComVisible(true)]
    public class ThemeStructureVersionEntity : IVersionEntity
    {
        private readonly IThemeStructureData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly Core.DTO.ThemeStructure _originalModel;
        private readonly Core.DTO.ThemeStructure _modifiedModel;
        private readonly Guid _themeId;

        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

        public ThemeStructureVersionEntity(
            IThemeStructureData dataAccess,
            VersionCommitManager commitManager,
            Core.DTO.ThemeStructure originalModel,
            Core.DTO.ThemeStructure modifiedModel,
            Guid themeId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _themeId = themeId;

            // Keyed by the theme_id column and flagged as a relation table; HasRelations starts
            // from the row count of the modified structure and is refreshed on save.
            _commitInfo = new VersionCommitInfo(
                TableConstants.ThemeStructures,
                "theme_id",
                isRelationTable: true,
                hasRelations: modifiedModel.Rows.Count > 0);
        }

        #region IVersionEntity Members

        public Result<bool> SaveVersionIfModified()
        {
            Result<Core.DTO.ThemeStructure> themeVersionResult;

            if (_themeId == Guid.Empty)
            {
                throw new Exception("theme ID  must have a valid Id");
            }
            if (_modifiedModel == null)
            {
                throw new Exception("Modified structure cannot be null");
            }

            _commitInfo.HasRelations = _modifiedModel.Rows.Count > 0;

            var isNewTheme = _originalModel == null;
            // Equality is decided by ThemeStructureComparer.DataComparer; when the original is
            // null, the theme counts as new regardless of this result.
            var dataIsModified = !ThemeStructureComparer.DataComparer.Equals(_originalModel, _modifiedModel);

            if (isNewTheme || dataIsModified)
            {
                themeVersionResult = _dataAccess.CreateTempVersion(_modifiedModel);

                if (themeVersionResult.Failure)
                {
                    // Rolls back every temp version registered on the shared manager, including
                    // those written by entities that ran before this one.
                    _commitManager.Rollback();
                }
                else
                {
                    // Registers removal of the new structure version, identified by the theme ID
                    // and version number the data layer returned.
                    _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(themeVersionResult.Value.Theme_id, themeVersionResult.Value.Version));
                }

                if (themeVersionResult.Failure)
                {
                    // The data layer's error text is appended directly after the fixed message,
                    // with no separator.
                    return Result.Fail(false, "Failed to save theme version" + themeVersionResult.Error);
                }
            }

            // True tells the coordinator that a temp version was written and a commit is needed;
            // false means nothing was written.
            return Result.Ok(isNewTheme || dataIsModified);
        }

        #endregion

    }

    /// <summary>
    /// Versions the theme record itself; both view models are mapped to DTOs with the mandator ID,
    /// so the comparison and the saved data share one shape.
    /// </summary>
    [ComVisible(true)]
    public class ThemeVersionEntity : IVersionEntity
    {
        private readonly IThemeData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly ThemeModel _originalModel;
        private readonly ThemeModel _modifiedModel;
        private readonly Guid _mandatorId;

        private VersionCommitInfo _commitInfo;

        public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

        public ThemeVersionEntity(
            IThemeData dataAccess,
            VersionCommitManager commitManager,
            ThemeModel originalModel,
            ThemeModel modifiedModel,
            Guid mandatorId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;

            // Names the Themes table and its id column; it is not a relation table and declares no
            // relations.
            _commitInfo = new VersionCommitInfo(
                TableConstants.Themes,
                "id",
                hasRelations: false);
        }

        #region IVersionEntity Members

        public Result<bool> SaveVersionIfModified()
        {
            // Id is nullable, and both null and Guid.Empty are rejected by throwing rather than by
            // returning a failed Result.
            if (_modifiedModel.Id == null || _modifiedModel.Id == Guid.Empty)
            {
                throw new Exception("modifiedModel must have a valid Id");
            }

            Result<Core.DTO.Theme> themeVersionResult;
            var isNewTheme = _originalModel == null;

            // A failed mapping throws rather than returning a failed Result, so the caller sees an
            // exception instead of Result.Fail.
            var mappingResult = ThemeMapper.MapViewToDto(_modifiedModel, _mandatorId);

            if (mappingResult.Failure)
            {
                throw new Exception("Failed to map modified theme model.");
            }

            var modifiedDto = mappingResult.Value;

            // Stays null for a new theme, so the comparer receives null as the original.
            Core.DTO.Theme originalDto = null;

            if (!isNewTheme)
            {
                var originalMappingResult = ThemeMapper.MapViewToDto(_originalModel, _mandatorId);

                if (originalMappingResult.Failure)
                {
                    throw new Exception("Failed to map original model.");
                }

                originalDto = originalMappingResult.Value;
            }

            var dataIsModified = !ThemeComparer.DataComparer.Equals(originalDto, modifiedDto);


            // Example: a new theme is saved even if the comparer reports equality; an existing
            // theme is saved only when the mapped DTOs differ.
            if (isNewTheme || dataIsModified)
            {
                themeVersionResult = _dataAccess.CreateTempVersion(modifiedDto);

                if (themeVersionResult.Failure)
                {
                    _commitManager.Rollback();
                }
                else
                {
                    // The undo removes the temp theme version by the ID and version number
                    // returned from CreateTempVersion.
                    _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(themeVersionResult.Value.Id, themeVersionResult.Value.Version));
                }

                if (themeVersionResult.Failure)
                {
                    return Result.Fail(false, "Failed to save theme version" + themeVersionResult.Error);
                }
            }

            return Result.Ok(isNewTheme || dataIsModified);
        }

        #endregion

    }

    /// <summary>
    /// Builds one entity for each stored part of a theme and drives them all to a single committed
    /// version; every entity shares _commitManager, so their undos form one list.
    /// </summary>
    [ComVisible(true)]
    public class ThemeVersioningCoordinator : IVersioningCoordinator<ThemeModel>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ThemeVersioningCoordinator));

        private readonly IThemeData _themeDal;
        private readonly IItemData _itemDal;
        private readonly IItemContentData _itemContentDal;
        private readonly IThemeStructureData _themeStructureDal;
        private readonly IRecertificationExcludedTargetGroupsData _recertificationExcludedTargetGroupsDal;
        private readonly IItemOUPermissionsData _itemOuPermissionsDal;
        private readonly VersionCommitManager _commitManager;

        /// <summary>
        /// Filled in entity order as each save succeeds, then handed to CommitVersion.
        /// </summary>
        private List<VersionCommitInfo> _commitInfo;
        private List<IVersionEntity> _versionEntities;

        public ThemeVersioningCoordinator(IThemeData themeDal, IItemData itemDal, IItemContentData itemContentDal, IThemeStructureData themeStructureDal,
            IRecertificationExcludedTargetGroupsData recertificationExcludedTargetGroupsDal, IItemOUPermissionsData itemOuPermissionsDal, VersionCommitManager commitManager)
        {
            _themeDal = themeDal;
            _itemDal = itemDal;
            _itemContentDal = itemContentDal;
            _themeStructureDal = themeStructureDal;
            _recertificationExcludedTargetGroupsDal = recertificationExcludedTargetGroupsDal;
            _itemOuPermissionsDal = itemOuPermissionsDal;
            _commitManager = commitManager;
            _commitInfo = new List<VersionCommitInfo>();
        }

        public Result<bool> SaveVersion(ThemeModel originalModel, ThemeModel modifiedModel, Guid mandatorId, int currentUserId, bool countAllTrainingTitlesForStatus = false)
        {
            // Reports an invalid Id as a failed Result, whereas the entities themselves throw for
            // the same condition.
            if (modifiedModel.Id == null || modifiedModel.Id == Guid.Empty)
            {
                return Result.Fail(false, "modifiedModel must have a valid Id");
            }


            // Forward slashes in the UNC material folder are turned into backslashes before the
            // theme's folder name is appended; themeFolderName is the last segment of that
            // material folder, used when preparing item content.
            var physicalThemeFolderPath = System.IO.Path.Combine(BOTheme.GetMaterialFolderAsUnc(mandatorId).Replace(@"/", @"\"), modifiedModel.FolderName);
            var themeFolderName = new System.IO.DirectoryInfo(BOTheme.GetMaterialFolderAsUnc(mandatorId)).Name;

            // Read once from the store by the modified theme's ID, then reused for both sides of
            // the structure entity.
            var themeStructure = _themeStructureDal.GetThemeStructure(modifiedModel.Id.Value);


            _versionEntities = new List<IVersionEntity>
            {
                new ItemVersionEntity(_itemDal,  _commitManager, originalModel, modifiedModel, mandatorId, currentUserId),
                new ThemeVersionEntity(_themeDal, _commitManager, originalModel, modifiedModel, mandatorId),
            };

            // The null-conditional passes null as the original list when there is no original
            // model, which marks the exclusions as new.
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

            // The stored structure is passed as both original and modified; the original is nulled
            // only when no original theme exists, which marks the structure as new.
            _versionEntities.Add(new ThemeStructureVersionEntity(_themeStructureDal, _commitManager, originalModel == null ? null : themeStructure, themeStructure, modifiedModel.Id.Value));
            // Receives item content prepared with the mandator ID and the theme folder name,
            // together with the physical folder path built above.
            _versionEntities.Add(new ItemContentVersionEntity(_itemContentDal, _commitManager, modifiedModel.PrepareItemContent(mandatorId, themeFolderName), physicalThemeFolderPath));


            var changesAreMade = false;

            // Entities run in list order; a failure stops the loop, so later entities never save,
            // and ThemeVersionEntity and ThemeStructureVersionEntity call the manager's rollback
            // before returning failure.
            foreach (var versionEntity in _versionEntities)
            {
                var saveResult = versionEntity.SaveVersionIfModified();
                if (saveResult.Failure)
                {
                    Log.Error(saveResult.Error);
                    return Result.Fail(false, $"Failed to save {versionEntity.CommitInfo.TableName} version");
                }

                _commitInfo.Add(versionEntity.CommitInfo);
                // Example: entities returning false, true, false give changesAreMade true, so one
                // commit covers every table.
                changesAreMade |= saveResult.Value;
            }

            // When every entity reports no change, no commit is made and the call returns
            // Ok(false).
            if (changesAreMade)
            {
                // Commits under the theme ID with the commit info of every entity, changed or not;
                // on failure the manager has already attempted a rollback.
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
