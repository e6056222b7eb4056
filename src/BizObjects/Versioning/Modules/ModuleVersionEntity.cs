using System;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning.Modules
{
	/// <summary>
	/// Saves current version of the module model entity and returns
	/// the commit info for use in a later version commit.
	/// </summary>
	public class ModuleVersionEntity : IVersionEntity
	{
		private readonly IModuleData _dataAccess;
		private readonly VersionCommitManager _commitManager;
		private readonly ModuleModel _originalModel;
		private readonly ModuleModel _modifiedModel;
		private readonly Guid _mandatorId;
		/// <summary>
		/// Passed to the mapper for both the original and modified model, so both are mapped the
		/// same way before comparison.
		/// </summary>
		private readonly bool _countAllTrainingTitlesForStatus;
		private readonly VersionCommitInfo _commitInfo = new VersionCommitInfo(TableConstants.Modules, "id");

		/// <inheritdoc />
		public VersionCommitInfo CommitInfo { get { return _commitInfo; } }

		/// <summary>
		/// Creates an instance of ModuleVersionEntity
		/// </summary>
		/// <param name="dataAccess">DataAccess to write the module version to database</param>
		/// <param name="commitManager">Manager to incrementally add rollback and commit tables</param>
		/// <param name="originalModel">Unchanged model from Database</param>
		/// <param name="modifiedModel">Modified model</param>
		/// <param name="mandatorId">Mandator owning the profile</param>
		/// <param name="countAllTrainingTitlesForStatus">Set to true to count local training titles for status distribution. False shows external training titles only.</param>
		public ModuleVersionEntity(IModuleData dataAccess, VersionCommitManager commitManager, ModuleModel originalModel, ModuleModel modifiedModel, Guid mandatorId, bool countAllTrainingTitlesForStatus)
		{
			_dataAccess = dataAccess;
			_commitManager = commitManager;
			_originalModel = originalModel;
			_modifiedModel = modifiedModel;
			_mandatorId = mandatorId;
			_countAllTrainingTitlesForStatus = countAllTrainingTitlesForStatus;
		}

		/// <inheritdoc />
		public Result<bool> SaveVersionIfModified()
		{
			// Id is nullable, so both null and Guid.Empty count as invalid. This is thrown rather
			// than returned as a failed result.
			if (_modifiedModel.Id == null || _modifiedModel.Id == Guid.Empty)
				throw new Exception("Modified model must have a valid Id");

			var isNewModel = _originalModel == null;
			var mappedResult = MapModifiedModelToDto();
			if (mappedResult.Failure)
				throw new Exception("Failed to map module model.");

			var mappedModified = mappedResult.Value;
			Module mappedOriginal = null;

			// Map the original model if it required
			if (!isNewModel)
			{
				var mappedOriginalResult = MapOriginalModelToDto();
				if (mappedOriginalResult.Failure)
					throw new Exception("Failed to map original model.");

				mappedOriginal = mappedOriginalResult.Value;
			}

			// For a new model mappedOriginal stays null. isNewModel then forces a save regardless
			// of the comparison result.
			var isModified = !IsModfiedEqualToOriginal(mappedModified, mappedOriginal);

			// Unlike edu offers, there is no configuration override here. Only a new model or a
			// data difference creates a version.
			if (isNewModel || isModified)
			{
				// No tempVersion exists, new model or something modified so we need save the version
				var createResult = CreateVersion(mappedModified);
				if (createResult.Failure)
					return Result.Fail(false, "Failed to save module version. " + createResult.Error);
			}

			// A failed insert returns earlier, so true here means a temp version was written.
			return Result.Ok(isNewModel || isModified);
		}

		private Result<Module> CreateVersion(Module mappedModified)
		{
			// making a call to DAL for creating a Module version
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

		private Result<Module> MapOriginalModelToDto()
		{
			// The same mandator and counting flag are used as for the modified model, so
			// differences come only from model content.
			return ModuleMapper.MapViewToDto(_originalModel, _mandatorId, _countAllTrainingTitlesForStatus);
		}

		private Result<Module> MapModifiedModelToDto()
		{
			return ModuleMapper.MapViewToDto(_modifiedModel, _mandatorId, _countAllTrainingTitlesForStatus);
		}
		/// <summary>
		/// Compares the content of the mapped version from the original model with the modified model.
		/// </summary>
		private static bool IsModfiedEqualToOriginal(Module mappedModified, Module mappedOriginal)
		{
			return ModuleComparer.DataComparer.Equals(mappedOriginal, mappedModified);
		}
	}
}
