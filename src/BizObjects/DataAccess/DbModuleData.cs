/*
 * Data access for modules and their assigned items. GetModule loads one module row with Dapper,
 * and the other methods create or remove temporary versions through DbVersionData. Each create
 * call passes the stored procedure name, the object's fields as parameters, its current Version
 * and a callback that writes a version back into that object. Removal is keyed by id for modules
 * but by module_id for assigned items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Modules (table tblModules) and their assigned items (table tblModuleItems) and their temporary versions.
    /// </summary>
    [ComVisible(true)]
    public class DbModuleData : IModuleData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbModuleData));

        /// <summary>
        /// Returns the first row of sp_GetModule for the id, the user's id and the requested
        /// version (a null version is sent as a database null), or default when no row comes back.
        /// appUser must not be null, since its UserId is read before the query runs.
        /// </summary>
        public Module GetModule(Guid id, IAppUser appUser, int? version)
        {
            const string sp = "sp_GetModule";

            using (var connection = Database.CreateConnection())
            {
                try
                {
                    return connection.Query<Module>(sp,
                        new { id, userId = appUser.UserId, version },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout).FirstOrDefault();
                }
                catch (SqlException ex)
                {
                    // Only SqlException is logged here. The plain throw rethrows it with its
                    // original stack trace, and the using block disposes the connection either
                    // way.
                    log.Error("Exception in GetModule: " + ex);
                    throw;
                }
            }
        }

        public Result<Module> CreateTempVersion(Module module)
        {
            // The three enum properties are cast to int so they are sent as their numeric values.
            // The parameter names must match those of sp_CreateModuleTempVersion, because Dapper
            // binds them by name.
            return DbVersionData.CreateTempVersion("sp_CreateModuleTempVersion", new
            {
                id = module.Id,
                mandator_id = module.MandatorId,
                timeRestrictionType = (int)module.TimeRestrictionType,
                availableFromWeeks = module.AvailableFromWeeks,
                availableToWeeks = module.AvailableToWeeks,
                availableFrom = module.AvailableFrom,
                availableTo = module.AvailableTo,
                scoringMode = module.ScoringMode,
                sortOrder = module.SortOrder,
                addItemScoreToModuleScore = module.AddItemScoreToModuleScore,
                participants = module.Participants,
                courseUnits = module.CourseUnits,
                trainers = module.Trainers,
                isCurriculum = module.IsCurriculum,
                target = module.Target,
                showInAppointments = module.ShowInAppointments,
                notificationEnabled = module.NotificationEnabled,
                notificationStartWeeks = module.NotificationStartWeeks,
                notificationEndWeeks = module.NotificationEndWeeks,
                repeatNotificationInWeeks = module.RepeatNotificationInWeeks,
                availabilityNotificationEnabled = module.AvailabilityNotificationEnabled,
                countAllTrainingTitlesForStatus = module.CountAllTrainingTitlesForStatus,
                viewMode = (int)module.ViewMode,
                learningPathBackgroundType = (int)module.LearningPathBackgroundType,
                chat_id = module.ChatId
            }, module.Version, module, version => module.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.Modules, "id").Success;
        }

        public Result<ModuleItem> CreateAssignedItemsTempVersion(ModuleItem moduleItem)
        {
            return DbVersionData.CreateTempVersion("sp_CreateModuleItemTempVersion", new
            {
                id = moduleItem.Id,
                module_id = moduleItem.ModuleId,
                item_id = moduleItem.ItemId,
                hidden = moduleItem.Hidden,
                manualStart = moduleItem.ManualStart,
                availableFrom = moduleItem.AvailableFrom,
                availableTo = moduleItem.AvailableTo,
                showInAppointments = moduleItem.ShowInAppointments,
                sortOrder = moduleItem.SortOrder,
                isPrecondition = moduleItem.IsPrecondition,
                dependsOnPreconditions = moduleItem.DependsOnPreconditions,
                isOptional = moduleItem.IsOptional
            }, moduleItem.Version, moduleItem, version => moduleItem.Version = version);
        }

        /// <summary>
        /// Passes module_id as the key column, where RemoveTempVersion passes id, so the id here is
        /// matched against module_id and not against a module item's own Id.
        /// </summary>
        public bool RemoveAssignedItemsTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.ModuleItems, "module_id").Success;
        }
    }
}
