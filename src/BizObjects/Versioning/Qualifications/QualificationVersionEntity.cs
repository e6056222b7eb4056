using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Versioning.Qualifications
{
    /// <summary>
    /// Versions the qualification row itself. A version is created when there is no original or
    /// when the mapped DTOs differ.
    /// </summary>
    [ComVisible(true)]
    public class QualificationVersionEntity : IVersionEntity
    {
        private readonly IQualificationData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly QualificationModel _originalModel;
        private readonly QualificationModel _modifiedModel;
        private readonly VersionCommitInfo _commitInfo;

        /// <summary>
        /// Returns the commit info for the object's table.
        /// </summary>
        public VersionCommitInfo CommitInfo => _commitInfo;

        public QualificationVersionEntity(IQualificationData dataAccess, 
            VersionCommitManager commitManager,
            QualificationModel originalModel, 
            QualificationModel modifiedModel)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;

            _commitInfo = new VersionCommitInfo(
                TableConstants.Qualifications,
                "id",
                false,
                false,
                false
            );
        }

        /// <summary>
        /// Checks if the original model is new or modified and creates a new version. If a new version is not needed, does nothing. Errors if version is required but was not completed.
        /// </summary>
        /// <returns>True if version is saved, false if modifications do not need a new version. Result is failed if version saved failed.</returns>
        public Result<bool> SaveVersionIfModified()
        {
            // new qualifications should have an Id
            if (_modifiedModel.Id == null || (_modifiedModel.Id == Guid.Empty))
                throw new Exception("Modified model must have a valid Id");


            // A null original means this is the first version, which is always created.
            var originalIsNew = _originalModel == null;

            // map modified again to compare with original. If they are the same then no new version. Not the same? create new version.
            var mappedModifiedResult = MapModifiedModelToDto();
            if (mappedModifiedResult.Failure)
                throw new Exception("Failed to map modified edu offer model.");

            var mappedModified = mappedModifiedResult.Value;

            Qualification mappedOriginal = null;

            // The original is mapped only when it exists. Otherwise the comparer receives null as
            // the original.
            if (!originalIsNew)
            {
                var mappedOriginalResult = MapOriginalModelToDto();
                if (mappedOriginalResult.Failure)
                    throw new Exception("Failed to map original model.");

                mappedOriginal = mappedOriginalResult.Value;
            }

            // This is evaluated even for a new original, so the comparer must accept a null first
            // argument.
            var wasModified = !IsModfiedEqualToOriginal(mappedModified, mappedOriginal);

            if (originalIsNew || wasModified)
            {
                var createVersionResult = CreateVersion(mappedModified);
                if (createVersionResult.Failure)
                    return Result.Fail(false, "Failed to save edu offer version");
            }

            // Reached with true only after CreateVersion succeeded. Otherwise the method returned
            // a failure above.
            return Result.Ok(originalIsNew || wasModified);
        }

        private Result<Qualification> CreateVersion(Qualification mappedModified)
        {
            // create a new temp version
            var createVersionResult = _dataAccess.CreateTempVersion(mappedModified);
            if (createVersionResult.Failure)
            {
                _commitManager.Rollback();
            }
            else
            {
                // The rollback uses the id and version of the created row, not of the input model.
                _commitManager.AddRollback(_commitInfo.TableName,
                    () =>
                        _dataAccess.RemoveTempVersion(createVersionResult.Value.Id, createVersionResult.Value.Version)
                );
            }

            return createVersionResult;
        }

        private Result<Qualification> MapOriginalModelToDto()
        {
            return QualificationMapper.MapViewToDto(_originalModel);
        }

        private Result<Qualification> MapModifiedModelToDto()
        {
            return QualificationMapper.MapViewToDto(_modifiedModel);
        }

        private static bool IsModfiedEqualToOriginal(
            Qualification mappedModified,
            Qualification mappedOriginal)
        {
            return QualificationComparer.DataComparer.Equals(mappedOriginal, mappedModified);
        }
    }
}
