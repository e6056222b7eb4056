using log4net;
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning.Modules
{
	/// <summary>
	/// Saves the current version of modified module model entities and commits the version.
	/// </summary>
	public class ModulesVersioningCoordinator : IVersioningCoordinator<ModuleModel>
	{
		private readonly IModuleData _moduleDal;
		private readonly IItemData _itemDal;
		private readonly IItemOUPermissionsData _itemOuPermissionsDal;
		private readonly IRecertificationExcludedTargetGroupsData _recertificationExcludedTargetGroupsDal;
		private readonly VersionCommitManager _commitManager;
		private static readonly ILog Log = LogManager.GetLogger(typeof(ModulesVersioningCoordinator));

		private List<VersionCommitInfo> _commitInfo;
		private List<IVersionEntity> _versionEntities;

		/// <summary>
		/// Creates an instance of ModulesVersioningCoordinator
		/// </summary>
		public ModulesVersioningCoordinator(IModuleData moduleDal, IItemData itemDal, IItemOUPermissionsData itemOuPermissionsDal, IRecertificationExcludedTargetGroupsData recertificationExcludedTargetGroupsDal, VersionCommitManager commitManager)
		{
			_moduleDal = moduleDal;
			_itemDal = itemDal;
			_itemOuPermissionsDal = itemOuPermissionsDal;
			_recertificationExcludedTargetGroupsDal = recertificationExcludedTargetGroupsDal;
			_commitManager = commitManager;
			_commitInfo = new List<VersionCommitInfo>();
		}
		/// <summary>
		/// Saves a new version of the module model into database if there are changes.
		/// </summary>
		/// <param name="originalModel">Original model</param>
		/// <param name="modifiedModel">Modified model</param>
		/// <param name="currentMandatorId">Mandator Id of current user.</param>
		/// <param name="currentUserId">Id of current user.</param>
		/// <param name="countAllTrainingTitlesForStatus">Set to true to count local training titles for status distribution. False shows external training titles only.</param>
		/// <returns>True if new version was saved.False if original and modified models were the same or there was error saving the updated model.</returns>
		public Result<bool> SaveVersion(
			ModuleModel originalModel,
			ModuleModel modifiedModel,
			Guid currentMandatorId,
			int currentUserId,
			bool countAllTrainingTitlesForStatus)
		{

			if (modifiedModel.Id == null || modifiedModel.Id == Guid.Empty)
				return Result.Fail(false, "modifiedModel must have a valid Id");

			// Entities are saved in this order: item, module, assigned items, recertification
			// excluded target groups, OU permissions. The first failure stops the rest.
			var versionEntities = new List<IVersionEntity>
			{
				/*For the item*/
				new ItemVersionEntity(_itemDal, _commitManager, originalModel, modifiedModel, currentMandatorId, currentUserId),

				/*for the module*/
				new ModuleVersionEntity(_moduleDal, _commitManager, originalModel, modifiedModel, currentMandatorId, countAllTrainingTitlesForStatus),

				/*items assigned to the module*/
				new ModuleItemsVersionEntity(_moduleDal, _commitManager, (Guid)modifiedModel.Id,  originalModel?.ItemsAssigned, modifiedModel.ItemsAssigned),

				/*recertification excluded OUs assigned to the module*/
				new RecertificationExcludedTargetGroupsVersionEntity(_recertificationExcludedTargetGroupsDal, _commitManager, (Guid)modifiedModel.Id,  originalModel?.RecertificationExcludedTargetGroups, modifiedModel.RecertificationExcludedTargetGroups),

				/*for Organization Units Permissions*/
				new ItemOUPermissionsVersionEntity(_itemOuPermissionsDal, _commitManager, (Guid)modifiedModel.Id,  originalModel?.Authorization.OrganisationUnitsPermissions, modifiedModel.Authorization.OrganisationUnitsPermissions)
			};

			// modifiedModel.Id was checked above, so the cast cannot meet a null.
			return SaveVersionEntitiesAndCommitVersion((Guid)modifiedModel.Id, versionEntities);
		}

		private Result<bool> SaveVersionEntitiesAndCommitVersion(
			Guid modelId,
			List<IVersionEntity> versionEntities)
		{

			bool atLeastOneEntityVersionSaved = false;
			foreach (var versionEntity in versionEntities)
			{
				var saveVersionResult = versionEntity.SaveVersionIfModified();
				if (saveVersionResult.Failure)
				{
					Log.Error(saveVersionResult.Error);
					return Result.Fail(false, $"Failed to save {versionEntity.CommitInfo.TableName} version");
				}
				// Commit info is added for every entity that saved without error, whether or not
				// it wrote a version.
				_commitInfo.Add(versionEntity.CommitInfo);

				// Stays true once any entity has written a version.
				atLeastOneEntityVersionSaved = atLeastOneEntityVersionSaved || saveVersionResult.Value;
			}

			if (atLeastOneEntityVersionSaved)
			{
				// A failed commit returns its error. A successful commit falls through and returns
				// true.
				var commitResult = _commitManager.CommitVersion(modelId, _commitInfo);
				if (commitResult.Failure)
					if (!commitResult.Success)
						return Result.Fail(false, commitResult.Error);
					else
						return Result.Ok(atLeastOneEntityVersionSaved);
			}
			// False means no entity wrote a version and no commit was attempted.
			return Result.Ok(atLeastOneEntityVersionSaved);
		}
	}
}
