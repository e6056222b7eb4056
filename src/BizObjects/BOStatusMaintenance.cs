/*
 * Runs a two-stage, per-client retention process for user statuses: pre-deletion marks aged
 * statuses, restoration reverses selected marks, and physical deletion later removes them. Each
 * stage loads its candidates through a stored procedure and first creates any archived users the
 * statuses lack. It then hands each status to a DBStatusDeletionManager with the matching action,
 * invalidates the module cache where applicable, and writes a daily deletion log. Per-status
 * failures are collected as text instead of stopping the run. Further helpers page through and
 * filter pre-deletion results for display, and limit which deletion-age choices are offered given
 * requalification spans.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.BizObjects.StatusDeletion;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Makes the class visible to COM clients, so its public static members form part of that
    /// surface too.
    /// </summary>
    [ComVisible(true)]
    public class BOStatusMaintenance
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOStatusMaintenance));

        /// <summary>
        /// AsReadOnly wraps the list, so callers can read the supported item types but cannot add
        /// or remove entries.
        /// </summary>
        public static readonly IReadOnlyCollection<ItemType> ItemTypesSupportingStatusDeletion = new List
        <ItemType>
        {
            ItemType.Theme,
            ItemType.Test,
            ItemType.Document,
            ItemType.TrainingTitle,
            ItemType.Poll,
            ItemType.Feedback,
            ItemType.Video
        }.AsReadOnly();

        /// <summary>
        /// Returns the ids of statuses that were successfully marked, even when the final log
        /// transaction does not complete. The start time comes from the database clock, so the
        /// logged window matches server time rather than the local machine.
        /// </summary>
        public static List<Guid> PreDeleteStatuses(Mandator mandator)
        {
            List<Guid> success = new List<Guid>();
            List<StatusDeletionInfo> statusesToBePreDeleted = GetStatusesToBePreDeleted(mandator.Id, mandator.DeleteAfterYearsDefault);
            DateTime dailyLogStartTime = Database.GetDatabaseTime();

            var errors = string.Empty;
            int overallResult = 0;

            var missingArchivedUserIds = new List<int>();
            foreach (var status in statusesToBePreDeleted)
            {
                // Only statuses with a positive user id and no archived user are collected, and
                // the Contains check keeps each user id once.
                if (!status.ArchivedUserId.HasValue && status.UserId > 0)
                {
                    if (!missingArchivedUserIds.Contains(status.UserId))
                        missingArchivedUserIds.Add(status.UserId);
                }
            }
            // This runs before the loop, so archived users already exist when each status is
            // pre-deleted; an empty list returns at once.
            CreateMissingArchivedUsers(missingArchivedUserIds, "pre-deletion");

            foreach (StatusDeletionInfo status in statusesToBePreDeleted)
            {
                try
                {
                    var cm = new DBStatusDeletionManager(
                        new StatusContextData(status),
                        DBStatusDeletionManager.ActionType.PreDeletion);
                    // A failed result is turned into an exception, so it shares the catch path
                    // below with thrown errors: it is logged, added to the error text, and the
                    // next status is still processed.
                    var r = cm.Execute();
                    if (r.Success)
                    {
                        log.InfoFormat("Status '{0}' for user '{1}' could be marked as preDeleted!", status.StatusId, status.UserName);
                        success.Add(status.StatusId);
                        // The module cache for this user and item is invalidated only after a
                        // successful mark, so failed statuses keep their cached state.
                        BOModules.Instance.InvalidateModuleCache(status.UserId, status.ItemId);
                    }
                    else
                    {
                        throw new Exception(r.Error);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(string.Format("Could not delete status {0} in mandator {1} for user {2} ({3})", status.StatusId, mandator.Name, status.UserName, status.UserId), ex);
                    errors += String.Format("Could not delete status {0} in mandator {1} for user ({2}). Exception: {3}", status.StatusId, mandator.Name, status.UserId, ex.Message) + Environment.NewLine;
                    // Any single failure sets the overall result to 1 for the whole run; it stays
                    // 0 only if every status succeeded.
                    overallResult = 1;
                    continue;
                }
            }

            // create the daily log
            DateTime dailyLogEndTime = Database.GetDatabaseTime();

            // The summary is appended after the per-status errors, so the stored text always ends
            // with a timestamped count line such as "8 from 10 statuses marked as pre-deleted".
            errors += $"{Database.GetDatabaseTime().ToString(mandator.ResourceString("AdminTool.Grid.ExportDateFormatString"))} - {success.Count} from {statusesToBePreDeleted.Count} statuses marked as pre-deleted";

            // The daily log and its detail rows are saved in one ambient transaction. Complete is
            // reached only when a positive log id comes back and the details save succeeds;
            // otherwise disposing the scope rolls back the enlisted work.
            using (var ts = new TransactionScope())
            {
                var dailyLog_id = BODailyDeletionLog.SavePreDeletionDailyLog(mandator.Id, BODailyDeletionLog.DeletionType.PreDeletion, dailyLogStartTime, dailyLogEndTime, success.Count, errors, overallResult);
                if (dailyLog_id != null && dailyLog_id > 0 && SavePreDeletionStatuses(dailyLog_id.Value, success))
                {
                    ts.Complete();
                }
            }

            return success;
        }

        /// <summary>
        /// Records which status ids belong to a daily log. A return value of 0 from Execute is read
        /// as success, and any other value gives false. A null list is replaced by an empty one, so
        /// the parameter is always built.
        /// </summary>
        public static bool SavePreDeletionStatuses(int dailyLog_id, List<Guid> predeletedStatuses)
        {
            string strProc = "sp_SaveStatusPreDeletionDetails";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@dailyLog_id", SqlDbType.Int) { Value = dailyLog_id }
            };

            predeletedStatuses = predeletedStatuses ?? new List<Guid>();
            var parTranslations = DbUtil.Param("@predeletedStatuses", predeletedStatuses);
            parameters.Add(parTranslations);

            using (var db = new DbAccess())
            {
                if (db.Execute(strProc, parameters) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns one page of pre-deleted statuses for a daily log, with optional item and
        /// item-type filters and a search split into text and pattern parts. The total match count
        /// comes back through an output parameter.
        /// </summary>
        public static DataTable GetPreDeletionStatuses(int dailyLog_id, string globalSearch, Guid? item_id, int? itemType_id, int pageIndex, int recordsPerPage, out int totalRecords)
        {
            var tuple = DbUtil.SplitSeachPattern(globalSearch, true);
            DynamicParameters parms = new DynamicParameters(new
            {
                DailyLog_id = dailyLog_id,
                SearchText = tuple.Item1,
                SearchPattern = tuple.Item2,
                item_id,
                itemType_id,
                PageIndex = pageIndex,
                RecordsPerPage = recordsPerPage
            });
            parms.Add("@totalRecords", dbType: DbType.Int32, direction: ParameterDirection.Output);
            using (var cn = Database.CreateConnection())
            {
                cn.Open();
                DataTable dt = new DataTable();
                dt.Load(cn.ExecuteReader("sp_GetPreDeletionStatuses", parms, null, Database.CommandTimeout, CommandType.StoredProcedure));
                // The output value is read only after Load has consumed the whole reader, because
                // Dapper fills output parameters once the result set is finished.
                totalRecords = parms.Get<int>("@totalRecords");

                return dt;
            }
        }

        /// <summary>
        /// Candidates are chosen by the stored procedure from the client id and its default
        /// deletion age in years. ToList materialises the rows before the connection is disposed.
        /// </summary>
        public static List<StatusDeletionInfo> GetStatusesToBePreDeleted(Guid mandator_id, int deleteAfterYearsDefault)
        {
            using (var cn = Database.CreateConnection())
            {
                cn.Open();
                return cn.Query<StatusDeletionInfo>("sp_GetStatusesToBePreDeleted",
                    new
                    {
                        mandator_id,
                        deleteAfterYearsDefault
                    }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// The requested status ids are sent as a table-valued parameter of type dbo.typeGuidList
        /// with one column named "value". An empty list sends an empty table.
        /// </summary>
        public static DataTable GetStatusesToBeRestored(Guid mandator_id, List<Guid> preDeletedStatuses)
        {
            var parameters = new DynamicParameters(new
            {
                mandator_id,
                itemIds = DbUtil.ConvertToDataTable(preDeletedStatuses, "value").AsTableValuedParameter("dbo.typeGuidList"),
            });

            using (var cn = Database.CreateConnection())
            {
                cn.Open();
                DataTable dt = new DataTable();
                dt.Load(cn.ExecuteReader("sp_GetStatusesToBeRestored", parameters, null, Database.CommandTimeout, CommandType.StoredProcedure));

                return dt;
            }
        }

        /// <summary>
        /// Restores previously pre-deleted statuses for the caller's client and reports attempted,
        /// restored and extra entries. The outcome is added to the action log and to the existing
        /// daily log.
        /// </summary>
        public static StatusRestorationInfo RestoreStatuses(AppUser appUser, int dailyLogId, List<Guid> preDeletedStatuses)
        {
            var sri = new StatusRestorationInfo();
            var startTime = DateTime.Now;
            var errors = string.Empty;
            DataTable dt = GetStatusesToBeRestored(appUser.MandantId, preDeletedStatuses);
            // The attempted count is the number of rows the procedure returned, which can differ
            // from the number of ids requested.
            sri.CountStatusesRestoresAttempted = dt.Rows.Count;

            foreach (DataRow row in dt.Rows)
            {
                // These conversions sit outside the try block, so a failure here ends the whole
                // method instead of skipping only this row.
                Guid statusId = CommonHelper.GetGuid(row["status_id"]);
                Guid itemId = CommonHelper.GetGuid(row["item_id"]);
                int? userId = CommonHelper.GetInt(row["user_id"]);
                string userName = row["userName"].ToString();
                string itemTitle = row["itemTitle"].ToString();
                DateTime startDate = (DateTime)row["startDate"];

                try
                {
                    // A row whose status was not in the requested list is still restored, and it
                    // is reported in ExtraRestored as a "user / item title" line.
                    if (!preDeletedStatuses.Contains(statusId))
                    {
                        sri.ExtraRestored += $"{Environment.NewLine}{userName} / {itemTitle}";
                    }

                    ItemType itemType = (ItemType)row["itemType_id"];
                    bool isExternal = CommonHelper.GetBool(row["isExternal"], false);
                    Guid? sessionId = CommonHelper.GetGuidNullable(row["session_id"]);
                    Guid? certificateId = CommonHelper.GetGuidNullable(row["certificate_id"]);
                    Guid? educationTimeId = CommonHelper.GetGuidNullable(row["educationTime_id"]);
                    bool isLatestStatusForSession = CommonHelper.GetBool(row["isLatestStatusForSession"], false);

                    // userId.Value throws when the row has no user id; because this is inside the
                    // try, such a row is logged as a failure and skipped.
                    StatusContextData data = new StatusContextData(
                        statusId: statusId,
                        fromUserId: userId.Value,
                        itemId: itemId,
                        isExternal: isExternal,
                        itemType: itemType,
                        startDate: startDate,
                        sessionId: sessionId,
                        certificateId: certificateId,
                        educationTimeId: educationTimeId,
                        isLatestStatusForSession: isLatestStatusForSession
                    );
                    var cm = new DBStatusDeletionManager(data, DBStatusDeletionManager.ActionType.Restore);
                    var r = cm.Execute();
                    if (r.Success)
                    {
                        sri.RestoredStatusIds.Add(statusId);
                        // The cache is invalidated for data.OriginalUserId, which comes from the
                        // context object, not directly from the row's user id.
                        BOModules.Instance.InvalidateModuleCache(data.OriginalUserId, itemId);
                    }
                    else
                    {
                        throw new Exception(r.Error);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(string.Format("Could not restore status {0} in mandator {1} for user ({2})", statusId, appUser.Mandator.Name, userId), ex);
                    errors += String.Format("Could not restore status {0} in mandator {1} for user ({2}). Exception: {3}", statusId, appUser.Mandator.Name, userId, ex.Message) + Environment.NewLine;
                    continue;
                }
            }

            var logMessage = $"{sri.RestoredStatusIds.Count} from {dt.Rows.Count} statuses restored. " + errors;
            // The duration is the local-clock difference since startTime in whole milliseconds,
            // for example 1,250.7 ms gives 1251 because Convert.ToInt32 rounds. The daily log id
            // is passed with the action.
            appUser.LogAction(EnumAction.ActRestorePreDeletedStatuses, logMessage, Convert.ToInt32(DateTime.Now.Subtract(startTime).TotalMilliseconds), null, null, appUser.UserId, dailyLogId);
            // This adds a timestamped line to the existing daily log instead of creating a new
            // one.
            BODailyDeletionLog.UpdatePreDeletionDailyLog(dailyLogId, $"{Environment.NewLine}{Database.GetDatabaseTime().ToString(appUser.ResourceString("AdminTool.Grid.ExportDateFormatString"))} - {logMessage}");
            return sri;
        }

        /// <summary>
        /// Physically deletes statuses that have been pre-deleted for longer than the client's
        /// configured number of days. Unlike pre-deletion, there is no cache invalidation and no
        /// transaction around the log write, and the log id returned is not checked.
        /// </summary>
        public static void PhysicallyDeleteStatuses(Mandator mandator)
        {
            DateTime operationStartTime = Database.GetDatabaseTime();

            StringBuilder errors = new StringBuilder();
            int overallResult = 0;
            List<Guid> success = new List<Guid>();
            var statusesToBePhysicallyDeleted = GetStatusesToBePhysicallyDeleted(mandator.Id, mandator.DeleteStatusPhysicalAfterDays);

            // fix statuses missing archived users
            var missingArchivedUserIds = statusesToBePhysicallyDeleted.Where(s => !s.ArchivedUserId.HasValue).Select(s => s.UserId).Distinct().ToList();
            CreateMissingArchivedUsers(missingArchivedUserIds, "physical deletion");

            foreach (StatusDeletionInfo status in statusesToBePhysicallyDeleted)
            {
                try
                {
                    var cm = new DBStatusDeletionManager(
                        new StatusContextData(status),
                        DBStatusDeletionManager.ActionType.Deletion);
                    var r = cm.Execute();
                    if (r.Success)
                    {
                        log.InfoFormat("Status '{0}' for user '{1}' was physically deleted",
                            status.StatusId, status.UserName);
                        success.Add(status.StatusId);
                    }
                    else
                    {
                        throw new Exception(r.Error);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(
                        string.Format(
                            "Could not pysically delete status {0} in mandator {1} for user {2} ({3})",
                            status.StatusId, mandator.Name, status.UserName, status.UserId), ex);
                    errors
                        .AppendFormat("Could not pysically delete status {0} in mandator {1} for user {2} ({3})",
                            status.StatusId, mandator.Name, status.UserId, ex.Message)
                        .AppendLine();
                    // As in pre-deletion, any single failed status sets the whole run's result to
                    // 1.
                    overallResult = 1;
                    continue;
                }
            }


            // create the daily log
            DateTime operationEndTime = Database.GetDatabaseTime();

            // The count summary goes after the per-status error lines, so the saved text always
            // ends with it, even when no failures occurred.
            errors.AppendFormat("{0} - {1} from {2} statuses physically deleted",
                Database.GetDatabaseTime()
                    .ToString(mandator.ResourceString("AdminTool.Grid.ExportDateFormatString")),
                success.Count,
                statusesToBePhysicallyDeleted.Count);
            // The same log method as pre-deletion is used; DeletionType.Deletion is what tells the
            // two runs apart.
            BODailyDeletionLog.SavePreDeletionDailyLog(
                mandator.Id,
                BODailyDeletionLog.DeletionType.Deletion,
                operationStartTime,
                operationEndTime,
                success.Count,
                errors.ToString(),
                overallResult);
        }

        /// <summary>
        /// The age threshold is given in days here, while pre-deletion candidates are chosen by
        /// years.
        /// </summary>
        public static List<StatusDeletionInfo> GetStatusesToBePhysicallyDeleted(Guid mandator_id, int deleteStatusPhysicalAfterDays)
        {
            using (var cn = Database.CreateConnection())
            {
                cn.Open();
                return cn.Query<StatusDeletionInfo>("sp_GetStatusesToBePhysicallyDeleted",
                    new
                    {
                        mandator_id,
                        deleteStatusPhysicalAfterDays
                    }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// insert necessary ArchivedUsers for the list of user ids provided
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns>true if method executed successfully, false otherwise</returns>
        public static bool CreateArchivedUsers(List<int> userIds)
        {
            // As in SavePreDeletionStatuses, a return value of 0 from Execute means success, and a
            // null list is sent as an empty one.
            string strProc = "sp_CreateArchivedUsers";

            var parameters = new List<SqlParameter>();

            userIds = userIds ?? new List<int>();
            var parTranslations = DbUtil.Param("@user_ids", userIds);
            parameters.Add(parTranslations);

            using (var db = new DbAccess())
            {
                if (db.Execute(strProc, parameters) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The current operation text is used only in log messages. A null list throws on Count,
        /// and an empty list returns without a database call.
        /// </summary>
        public static void CreateMissingArchivedUsers(List<int> userIdsMissingArchiveUser, string currentOperation)
        {
            if (userIdsMissingArchiveUser.Count <= 0) return;

            // Failure is only logged and not passed back, so both deletion runs go on with their
            // per-status work either way.
            var archivedUsersFixOk = CreateArchivedUsers(userIdsMissingArchiveUser);
            if (archivedUsersFixOk)
                log.InfoFormat("Created '{0}' archived users for status {1}", userIdsMissingArchiveUser.Count, currentOperation);
            else
                log.WarnFormat("Creating archived users for status {0} failed!", currentOperation);
        }

        /// <summary>
        /// Pages through distinct item titles for a filter list. Offset and batch size select the
        /// window, and splitOn "title" maps the first column to the id and the title column to the
        /// string.
        /// </summary>
        public static List<Tuple<Guid,string>> GetItemTitleFilterValues(int? dailyLog_id, string filterText, int offset, int batchSize)
        {
            filterText = DbUtil.WildcardSearch(filterText, false, true, true);

            using (var cn = Database.CreateConnection())
            {
                cn.Open();
                return cn.Query("sp_GetItemTitlesForPreDeletionFilter",
                    (Guid id, string title) => new Tuple<Guid, string>(id, title),
                    new
                    {
                        dailyLog_id,
                        filterText,
                        offset,
                        batchSize
                    },
                    commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure,
                    buffered: true,
                    splitOn: "title").ToList();
            }
        }

        /// <summary>
        /// Filters all available ExpiresAfterYears
        /// </summary>
        /// <param name="allStatusDeleteAfterYears"></param>
        /// <param name="recertificationSpanMonths"></param>
        /// <param name="requalificationSpanMonths"></param>
        /// <param name="requalificationPeriodType"></param>
        /// <returns></returns>
        public static List<int> AllowedStatusDeleteAfterYears(List<int> allStatusDeleteAfterYears, int? recertificationSpanMonths, int? requalificationSpanMonths, BOCreditPoints.RequalificationType requalificationPeriodType)
        {
            // Worked example for a yearly requalification with no recertification span: the months
            // become 23, and the maximum of 0 and 23 is 23. From [1, 2, 3], 1*12 is not greater
            // than 23, so the result is [2, 3].
            if (allStatusDeleteAfterYears == null) throw new ArgumentNullException(nameof(allStatusDeleteAfterYears));

            //if no requalificationsettings
            if (recertificationSpanMonths == null && requalificationSpanMonths == null && requalificationPeriodType != BOCreditPoints.RequalificationType.Yearly)
                return allStatusDeleteAfterYears;

            // A yearly period replaces any supplied requalification span with 23 months.
            if (requalificationPeriodType == BOCreditPoints.RequalificationType.Yearly)
                requalificationSpanMonths = 24 - 1; //24 months -1 month margin

            // A year count is kept only if its months are strictly greater than the larger span.
            // With a recertification span of 36, 3 years (36 months) is dropped and 4 years is
            // kept.
            return allStatusDeleteAfterYears.Where(y => y * 12 > Math.Max(recertificationSpanMonths ?? 0, requalificationSpanMonths ?? 0)).ToList();
        }
    }
}
