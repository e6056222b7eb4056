using System;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning.EduOffers
{
	/// <summary>
	/// Saves current version of the eduOffer model entity and returns
	/// the commit info for use in a later version commit.
	/// </summary>
	public class EduOfferVersionEntity : IVersionEntity
	{
		private readonly IEduOfferData _dataAccess;
		private readonly VersionCommitManager _commitManager;
		private readonly EduOfferModel _originalModel;
		private readonly EduOfferModel _modifiedModel;
		private readonly Guid _mandatorId;
		private readonly VersionCommitInfo _commitInfo = new VersionCommitInfo(TableConstants.EduOffers, "id");

		/// <inheritdoc />
		public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

		/// <summary>
		/// Creates an instance of EduOfferVersionEntity
		/// </summary>
		public EduOfferVersionEntity(IEduOfferData dataAccess, VersionCommitManager commitManager,
			EduOfferModel originalModel, EduOfferModel modifiedModel, Guid mandatorId)
		{
			_dataAccess = dataAccess;
			_commitManager = commitManager;
			_originalModel = originalModel;
			_modifiedModel = modifiedModel;
			_mandatorId = mandatorId;
		}

		/// <inheritdoc />
		public Result<bool> SaveVersionIfModified()
		{
			// Id is nullable, so both null and Guid.Empty count as invalid. This is thrown rather
			// than returned as a failed result.
			if (_modifiedModel.Id == null || _modifiedModel.Id == Guid.Empty)
				throw new Exception("Modified model must have a valid Id");

			// A null original means a new record, which always gets a version.
			var isNewModel = _originalModel == null;
			var mappedResult = MapModifiedModelToDto();
			if (mappedResult.Failure)
				throw new Exception("Failed to map modified edu offer model.");

			var mappedModified = mappedResult.Value;
			EduOffer mappedOriginal = null;

			// Map the original model if it required
			if (!isNewModel)
			{
				var mappedOriginalResult = MapOriginalModelToDto();
				if (mappedOriginalResult.Failure)
					throw new Exception("Failed to map original model.");

				mappedOriginal = mappedOriginalResult.Value;
			}

			// For a new record the comparison still runs against a null original, but isNewModel
			// forces a save either way.
			var isModified = !IsModfiedEqualToOriginal(mappedModified, mappedOriginal);

			// A mandatory change made by configuration forces a version even when the mapped data
			// compare equal.
			if (isNewModel || isModified || _modifiedModel.IsMandatoryChangedByConfig)
			{
				// No tempVersion exists, new model or something modified so we need save the version
				var createResult = CreateVersion(mappedModified);
				if (createResult.Failure)
					return Result.Fail(false, "Failed to save edu offer version. " + createResult.Error);
				return Result.Ok(true);
			}

			return Result.Ok(false);
		}

		private Result<EduOffer> CreateVersion(EduOffer mappedModified)
		{
			// making a call to DAL for creating a EduOffer version
			var createVersionResult = _dataAccess.CreateTempVersion(mappedModified);
			// A failed insert rolls back everything registered with the commit manager so far. A
			// successful one registers an undo that removes exactly this temp version.
			if (createVersionResult.Failure)
				_commitManager.Rollback();
			else
				_commitManager.AddRollback(_commitInfo.TableName,
					() => _dataAccess.RemoveTempVersion(createVersionResult.Value.Id, createVersionResult.Value.Version));

			return createVersionResult;
		}

		private Result<EduOffer> MapOriginalModelToDto()
		{
			return EduOfferMapper.MapViewToDto(_originalModel);
		}

		private Result<EduOffer> MapModifiedModelToDto()
		{
			return EduOfferMapper.MapViewToDto(_modifiedModel);
		}
		/// <summary>
		/// Compares the content of the mapped version from the original model with the modified model.
		/// </summary>
		private static bool IsModfiedEqualToOriginal(EduOffer mappedModified, EduOffer mappedOriginal)
		{
			return EduOfferComparer.DataComparer.Equals(mappedOriginal, mappedModified);
		}
	}
}
