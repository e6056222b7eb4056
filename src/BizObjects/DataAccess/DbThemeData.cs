/*
 * Creates and removes temporary versions of themes through DbVersionData. The create method sends
 * the theme's fields to sp_CreateThemeTempVersion together with theme.Version and a callback that
 * assigns the version it receives to theme.Version. The remove method deletes by id from the
 * themes table.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Temporary versions of themes (table tblThemes).
    /// </summary>
    [ComVisible(true)]
    public class DbThemeData : IThemeData
    {
        public Result<Theme> CreateTempVersion(Theme theme)
        {
            // Dapper binds each anonymous-object property to the procedure parameter of the same
            // name, so a new theme column must be added here under the procedure's parameter name.
            return DbVersionData.CreateTempVersion("sp_CreateThemeTempVersion", new
            {
                id = theme.Id,
                mandator_id = theme.MandatorId,
                url = theme.Url,
                published = theme.Published,
                importedDate = theme.ImportedDate,
                displayInEducationOffer_old = theme.DisplayInEducationOffer_old,
                isExercise = theme.IsExercise,
                themeViewerOptions = theme.ThemeViewerOptions,
                themeVersion = theme.ThemeVersion,
                keepScormDataDays = theme.KeepScormDataDays,
                calcStatusIncludeCompleted = theme.CalcStatusIncludeCompleted,
                calcStatusIncludeExercises = theme.CalcStatusIncludeExercises,
                calcStatusIncludeExams = theme.CalcStatusIncludeExams,
                calcStatusUseBestValues = theme.CalcStatusUseBestValues,
                statusThreshold = theme.StatusThreshold,
                manifest_id = theme.Manifest_id,
                player_id = theme.Player_id,
                importPath = theme.ImportPath,
                importedBy_user_id = theme.ImportedBy_user_id,
                targetDevice = theme.TargetDevice,
                learningObjective = theme.LearningObjective,
                learningDuration = theme.LearningDuration,
                themeWidth = theme.ThemeWidth,
                themeHeight = theme.ThemeHeight,
                doPseudonymiseScormData = theme.DoPseudonymiseScormData,
                updateNotificationMailsending = theme.UpdateNotificationMailsending,
                updateNotificationText = theme.UpdateNotificationText
            }, theme.Version, theme, version => theme.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            // Only the Success flag of the delete result reaches the caller.
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.Themes, "id").Success;
        }
    }
}
