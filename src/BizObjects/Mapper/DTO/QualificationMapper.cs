/*
 * Maps a qualification model to its DTO, in one direction only. A missing Id becomes Guid.Empty, a
 * missing Version becomes 1, and the period beginning is stored as a byte. The other values,
 * including the assigned target groups, items and exchangers, are assigned directly.
 */
using System;
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class QualificationMapper
    {
        #region Members

        public static Result<Core.DTO.Qualification> MapViewToDto(QualificationModel model)
        {
            if (model == null)
                return Result.Fail<Core.DTO.Qualification>("Can't map qualification from a null model");

            // QualificationPeriodBeginning is cast to byte, so the DTO holds its numeric value.
            var dto = new Core.DTO.Qualification
            {
                Id = model.Id ?? Guid.Empty,
                Version = model.Version ?? 1,
                CodeKey = model.CodeKey,
                MinTime = model.MinTime,
                MinTimeYearly = model.MinTimeYearly,
                QualificationPeriodMonths = model.QualificationPeriodMonths,
                QualificationPeriodBeginning = (byte)model.QualificationPeriodBeginning,
                UserQualificationPeriodsStarted = model.UserQualificationPeriodsStarted,
                RollingPeriodMonths = model.RollingPeriodMonths,
                SaveEducationTimeFromTransitionalYear = model.SaveEducationTimeFromTransitionalYear,
                AssignedTargetGroups = model.AssignedTargetGroups,
                ItemsAssigned = model.ItemsAssigned,
                Exchangers = model.Exchangers
            };

            return Result.Ok(dto);
        }

        #endregion
    }
}
