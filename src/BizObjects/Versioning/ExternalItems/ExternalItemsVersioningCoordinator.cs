using log4net;
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;

namespace Veldabex.BizObjects.Versioning.ExternalItems
{
	/// <summary>
	/// Coordinates versioning of External Items
	/// </summary>
	public class ExternalItemsVersioningCoordinator : IVersioningCoordinator<ExternalItemModel>
	{
		private readonly IExternalItemData _externalItemDal;
		private readonly IItemData _itemDal;
		private readonly IItemOUPermissionsData _itemOuPermissionsDal;
		private readonly VersionCommitManager _commitManager;
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExternalItemsVersioningCoordinator));
		private List<VersionCommitInfo> _commitInfo;
		private List<IVersionEntity> _versionEntities;

		/// <summary>
		/// Creates an instance of ExternalItemsVersioningCoordinator
		/// </summary>
		public ExternalItemsVersioningCoordinator(IExternalItemData externalItemDal, IItemData itemDal, IItemOUPermissionsData itemOuPermissionsDal, VersionCommitManager commitManager)
		{
			_externalItemDal = externalItemDal;
			_itemDal = itemDal;
			_itemOuPermissionsDal = itemOuPermissionsDal;
			_commitManager = commitManager;
			_commitInfo = new List<VersionCommitInfo>();
		}

		/// <summary>
		/// Saves a new version of the externalItem model into database if there are changes.
		/// </summary>
		/// <returns>True if new version was saved.False if original and modified models were the same or there was error saving the updated model.</returns>
		public Result<bool> SaveVersion(ExternalItemModel originalModel, ExternalItemModel modifiedModel, Guid mandatorId, int currentUserId, bool countAllTrainingTitlesForStatus = false /*Param not relevant*/)
		{

			if (modifiedModel.Id == null || modifiedModel.Id == Guid.Empty)
				return Result.Fail(false, "modifiedModel must have a valid Id");

			// Entities are saved in this order: item, external item, OU permissions. The first
			// failure returns immediately, so later entities are not saved.
			var versionEntities = new List<IVersionEntity>()
			{
				/*For the item*/
				new ItemVersionEntity(_itemDal, _commitManager, originalModel, modifiedModel, mandatorId, currentUserId),

				/*for the externalitem*/
				new ExternalItemVersionEntity(_externalItemDal, _commitManager, originalModel, modifiedModel, mandatorId),

				new ItemOUPermissionsVersionEntity(_itemOuPermissionsDal, _commitManager, (Guid)modifiedModel.Id, originalModel?.Authorization.OrganisationUnitsPermissions, modifiedModel.Authorization.OrganisationUnitsPermissions)
			};

			/*Saving all the versions (saveVersionIfModified will only save if there is a modification)*/
			var commitRequired = false;
			// Clears commit info left from an earlier call on this instance, so it never reaches
			// this commit.
			_commitInfo.Clear();
			foreach (var versionEntity in versionEntities)
			{

				var saveVersionResult = versionEntity.SaveVersionIfModified();
				if (saveVersionResult.Failure)
				{
					Log.Error(saveVersionResult.Error);
					return Result.Fail(false, $"Failed to save {versionEntity.CommitInfo.TableName} version");
				}
				// Stays true once any entity has written a version.
				commitRequired |= saveVersionResult.Value;
				// Commit info is added for every entity that saved without error, including ones
				// that wrote nothing.
				_commitInfo.Add(versionEntity.CommitInfo);
			}

			if (commitRequired)
			{
				// Commit the version.
				var commitResult = _commitManager.CommitVersion((Guid)modifiedModel.Id, _commitInfo);
				if (commitResult.Failure)
					return Result.Fail(false, commitResult.Error);
			}
			return Result.Ok(commitRequired);
		}
	}
}
