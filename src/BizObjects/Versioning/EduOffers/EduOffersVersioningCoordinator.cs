using log4net;
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning.EduOffers
{
	/// <summary>
	/// Saves the current version of modified EduOffer model entities and commits the version.
	/// </summary>
	public class EduOffersVersioningCoordinator : IVersioningCoordinator<EduOfferModel>
	{
		private List<IVersionEntity> _versionEntities;
		private readonly IEduOfferData _eduOfferDal;
		private readonly IItemData _itemDal;
		private readonly IItemOUPermissionsData _itemOuPermissionsDal;
		private readonly VersionCommitManager _commitManager;
		private List<VersionCommitInfo> _commitInfo;
		private static readonly ILog Log = LogManager.GetLogger(typeof(EduOffersVersioningCoordinator));

		/// <summary>
		/// Creates an instance of EduOffersVersioningCoordinator
		/// </summary>
		public EduOffersVersioningCoordinator(IEduOfferData externalItemDal, IItemData itemDal, IItemOUPermissionsData itemOuPermissionsDal,
			VersionCommitManager commitManager)
		{
			_eduOfferDal = externalItemDal;
			_itemDal = itemDal;
			_itemOuPermissionsDal = itemOuPermissionsDal;
			_commitManager = commitManager;
			_commitInfo = new List<VersionCommitInfo>();
		}

		/// <summary>
		/// Saves a new version of the eduOffer model into database if there are changes.
		/// </summary>
		/// <returns>True if new version was saved.False if original and modified models were the same or there was error saving the updated model.</returns>
		public Result<bool> SaveVersion(EduOfferModel originalModel,
			EduOfferModel modifiedModel, Guid mandatorId, int currentUserId, bool countAllTrainingTitlesForStatus = false /*Param not relevant*/)
		{

			if (modifiedModel.Id == null || modifiedModel.Id == Guid.Empty)
				return Result.Fail(false, "modifiedModel must have a valid Id");
			bool isModified = false;


			// Entities are saved in this order: item, edu offer, OU permissions. The first failure
			// returns immediately, so later entities are not saved.
			var versionEntities = new List<IVersionEntity>()
			{
				/*For the item*/
				new ItemVersionEntity(_itemDal, _commitManager, originalModel, modifiedModel, mandatorId, currentUserId),

				/*for the eduOffer*/
				new EduOfferVersionEntity(_eduOfferDal, _commitManager, originalModel, modifiedModel, mandatorId),

				/*for Organization Units Permissions*/
				new ItemOUPermissionsVersionEntity(_itemOuPermissionsDal, _commitManager, (Guid)modifiedModel.Id, originalModel?.Authorization.OrganisationUnitsPermissions, modifiedModel.Authorization.OrganisationUnitsPermissions)
			};

			//Saving all the versions (saveVersionIfModified will only save if there is a modification)
			foreach (var versionEntity in versionEntities)
			{
				var saveVersionResult = versionEntity.SaveVersionIfModified();
				if (saveVersionResult.Failure)
				{
					Log.Error(saveVersionResult.Error);
					return Result.Fail(false, $"Failed to save {versionEntity.CommitInfo.TableName} version");
				}
				// Once any entity reports a saved version, the whole call counts as modified.
				isModified = isModified || saveVersionResult.Value;
				// Commit info is collected for every entity that saved without error, whether or
				// not it wrote a version.
				_commitInfo.Add(versionEntity.CommitInfo);
			}

			if (isModified)
			{
				// Commit the version.
				var commitResult = _commitManager.CommitVersion((Guid)modifiedModel.Id, _commitInfo);
				if (commitResult.Failure)
					return Result.Fail(false, commitResult.Error);
			}
			return Result.Ok(isModified);
		}
	}
}
