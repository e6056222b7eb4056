/*
 * Decides whether an external item changed and, if so, writes a temporary version through the data
 * layer and registers a matching undo step with the shared commit manager. Both models are mapped
 * to DTOs and compared with a data comparer, and a null original counts as a new item. The
 * coordinator later commits every entity's temporary version together, using CommitInfo.
 */
using System;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Versioning.ExternalItems
{
	/// <summary>
	/// Saves current version of the external item model entity and returns
	/// the commit info for use in a later version commit.
	/// </summary>
	public class ExternalItemVersionEntity : IVersionEntity
	{
		private readonly IExternalItemData _dataAccess;
		private readonly VersionCommitManager _commitManager;
		private readonly ExternalItemModel _originalModel;
		private readonly ExternalItemModel _modifiedModel;
		private readonly Guid _mandatorId;
		/// <summary>
		/// Identifies the external items table and its id column. The table name also labels the
		/// rollback step registered in CreateVersion.
		/// </summary>
		private readonly VersionCommitInfo _commitInfo = new VersionCommitInfo(TableConstants.ExternalItems, "id");

		/// <inheritdoc />
		public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

		/// <summary>
		/// Creates an instance of ExternalItemVersionEntity
		/// </summary>
		public ExternalItemVersionEntity(IExternalItemData dataAccess, VersionCommitManager commitManager,
			ExternalItemModel originalModel, ExternalItemModel modifiedModel, Guid mandatorId)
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
			// A missing Id or a failed mapping of the modified model throws instead of returning a
			// failed result.
			if (_modifiedModel.Id == null || _modifiedModel.Id == Guid.Empty)
				throw new Exception("Modified model must have a valid Id");

			bool isModified = false;
			bool isNewModel = _originalModel == null;
			var mappedResult = MapModifiedModelToDto();
			if (mappedResult.Failure)
				throw new Exception("Failed to map modified external item model.");

			var mappedModified = mappedResult.Value;
			ExternalItem mappedOriginal = null;

			if (!isNewModel)
			{
				var mappedOriginalResult = MapOriginalModelToDto();
				// A failed mapping of the original, by contrast, returns a failed result that
				// carries the mapper's error.
				if (mappedOriginalResult.Failure)
					return Result.Fail(false, "Failed to map original model. " + mappedOriginalResult.Error);
				mappedOriginal = mappedOriginalResult.Value;
			}

			// For a new model the comparer is never called, so the null mappedOriginal does not
			// reach it.
			if (isNewModel || !IsModfiedEqualToOriginal(mappedModified, mappedOriginal))
			{
				// No tempVersion exists, new model or something modified so we need save the version
				var createResult = CreateVersion(mappedModified);
				if (createResult.Failure)
					return Result.Fail(false, "Failed to save external item version. " + createResult.Error);
				isModified = true;
			}

			// True only when a temporary version was written.
			return Result.Ok(isModified);
		}

		private Result<ExternalItem> CreateVersion(ExternalItem mappedModified)
		{
			var createVersionResult = _dataAccess.CreateTempVersion(mappedModified);
			// On failure every rollback registered so far is run. On success, removal of this
			// temporary version by the returned Id and Version is queued for a later rollback.
			if (createVersionResult.Failure)
				_commitManager.Rollback();
			else
				_commitManager.AddRollback(_commitInfo.TableName,
					() => _dataAccess.RemoveTempVersion(createVersionResult.Value.Id, createVersionResult.Value.Version));

			return createVersionResult;
		}

		private Result<ExternalItem> MapOriginalModelToDto()
		{
			return ExternalItemMapper.MapViewToDto(_originalModel);
		}

		private Result<ExternalItem> MapModifiedModelToDto()
		{
			return ExternalItemMapper.MapViewToDto(_modifiedModel);
		}
		/// <summary>
		/// Compares the content of the mapped version from the original model with the modified model.
		/// </summary>
		private static bool IsModfiedEqualToOriginal(ExternalItem mappedModified, ExternalItem mappedOriginal)
		{
			return ExternalItemComparer.DataComparer.Equals(mappedOriginal, mappedModified);
		}
	}
}
