using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Temporary versions of themes (table tblThemes).
    /// </summary>
    [ComVisible(true)]
    public class DbThemeData : IThemeData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbThemeData));

        public Result<Theme> CreateTempVersion(Theme theme)
        {
            const string sp = "sp_CreateThemeTempVersion";
            var param = new DynamicParameters(new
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
            });
            param.Add("@version", theme.Version, DbType.Int32, ParameterDirection.InputOutput);

            using (var connection = Database.CreateConnection())
            {
                try
                {
                    connection.Execute(sp, param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in CreateTempVersion: " + ex);
                    return Result.Fail<Theme>($"SqlException occurred calling {sp}, check the log for details.");
                }
            }

            theme.Version = param.Get<int>("@version");
            return Result.Ok(theme);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.Themes, "id").Success;
        }
    }
}
