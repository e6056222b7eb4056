using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Core.Enums.MailTemplate;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Modules (learning programmes made of items): the module, its items and their preconditions. The module rows and the item lists
    /// of a module per user are cached until <see cref="InvalidateModuleCache"/> is called for them.
    /// </summary>
    [ComVisible(true)]
    public class BOModules
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOModules));

        private static readonly BOModules _instance = new BOModules();

        // module id -> module row (current version)
        private readonly ConcurrentDictionary<Guid, DataRow> _moduleCache = new ConcurrentDictionary<Guid, DataRow>();

        // (module id, user id) -> items of the module as the user sees them
        private readonly ConcurrentDictionary<Tuple<Guid, int>, DataTable> _moduleItemsCache = new ConcurrentDictionary<Tuple<Guid, int>, DataTable>();

        /// <summary>
        /// Sort orders of <see cref="SelectByModule"/> (value passed to the stored procedure as @sortSpec).
        /// </summary>
        public enum ItemSortSpec
        {
            SortOrder_Asc = 0,
            SortOrder_Desc = 1
        }

        public static BOModules Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The module with the given id (title, titleForLearners, availableFrom, availableTo, ...); null when there is none.
        /// </summary>
        public DataRow GetModule(Guid moduleId)
        {
            DataRow cached;
            if (_moduleCache.TryGetValue(moduleId, out cached))
            {
                return cached;
            }

            DataRow row = SelectModule(moduleId, null);
            if (row != null)
            {
                _moduleCache[moduleId] = row;
            }
            return row;
        }

        /// <summary>
        /// The module with the given id in version <paramref name="date"/> (null: the current version); null when there is none or the id is no Guid.
        /// </summary>
        public DataRow GetModule(string moduleId, int? date = null)
        {
            Guid id;
            if (!Guid.TryParse(moduleId, out id))
            {
                log.WarnFormat("GetModule called with '{0}', which is no module id", moduleId);
                return null;
            }
            return date.HasValue ? SelectModule(id, date) : GetModule(id);
        }

        /// <summary>
        /// The items of the module as the user sees them (item_id, sortOrder, title, titleForLearners, itemType_id, ...), in their order.
        /// </summary>
        /// <param name="languageId">language of the titles (null: the user's language)</param>
        /// <param name="combineModules">the mandator combines the items of modules that contain modules</param>
        public DataTable GetModuleItems(Guid mandatorId, bool multiMandator, int? languageId, bool combineModules, Guid moduleId, int userId)
        {
            var key = Tuple.Create(moduleId, userId);
            DataTable cached;
            if (languageId == null && _moduleItemsCache.TryGetValue(key, out cached))
            {
                return cached;
            }

            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@multiMandator", SqlDbType.Bit) { Value = multiMandator },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = (object)languageId ?? DBNull.Value },
                new SqlParameter("@combineModules", SqlDbType.Bit) { Value = combineModules },
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId }
            };
            DataTable table = DbProcedures.GetTable("sp_GetModuleItems", parms);
            if (languageId == null)
            {
                _moduleItemsCache[key] = table;
            }
            return table;
        }

        /// <summary>
        /// One page of the items of the module (id, module_id, item_id, version, hidden, manualStart, availableFrom, availableTo,
        /// showInAppointments, sortOrder, isPrecondition, dependsOnPreconditions, isOptional, title, ...).
        /// </summary>
        /// <param name="itemType">only items of this type (<see cref="ItemType.All"/>: all)</param>
        /// <param name="cursorPos">first record (1-based)</param>
        /// <param name="maxRecords">records per page</param>
        /// <param name="rowCount">receives the number of all matching records</param>
        public DataTable SelectByModule(Guid moduleId, ItemType itemType, int cursorPos, int maxRecords, ref int rowCount, ItemSortSpec sortSpec, AppUser currentUser)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId },
                new SqlParameter("@itemType_id", SqlDbType.Int) { Value = (int)itemType },
                new SqlParameter("@cursorPos", SqlDbType.Int) { Value = cursorPos > 0 ? cursorPos : 1 },
                new SqlParameter("@recordsPerPage", SqlDbType.Int) { Value = maxRecords },
                new SqlParameter("@sortSpec", SqlDbType.Int) { Value = (int)sortSpec },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = currentUser.MandantId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = currentUser.UserId },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = currentUser.LanguageId }
            };
            DataTable table = DbProcedures.GetTable("sp_GetModuleItemsByModule", parms);
            rowCount = table.Rows.Count > 0 && table.Columns.Contains("recordsInDatabase")
                ? Convert.ToInt32(table.Rows[0]["recordsInDatabase"])
                : table.Rows.Count;
            return table;
        }

        /// <summary>
        /// Adds the item to the module at position <paramref name="sortOrder"/>.
        /// </summary>
        public void ApplyItemToModule(Guid moduleId, Guid itemId, ItemType itemType, bool forceCompletion, bool isMandatory, DateTime? expirationDate,
            DateTime? beginDate, bool hasExamBeginDate, int sortOrder, bool isStartOfModule, bool isEndOfModule, bool hasElearning)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId },
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId },
                new SqlParameter("@itemType_id", SqlDbType.Int) { Value = (int)itemType },
                new SqlParameter("@forceCompletion", SqlDbType.Bit) { Value = forceCompletion },
                new SqlParameter("@isMandatory", SqlDbType.Bit) { Value = isMandatory },
                new SqlParameter("@expirationDate", SqlDbType.DateTime) { Value = (object)expirationDate ?? DBNull.Value },
                new SqlParameter("@beginDate", SqlDbType.DateTime) { Value = (object)beginDate ?? DBNull.Value },
                new SqlParameter("@hasExamBeginDate", SqlDbType.Bit) { Value = hasExamBeginDate },
                new SqlParameter("@sortOrder", SqlDbType.Int) { Value = sortOrder },
                new SqlParameter("@isStartOfModule", SqlDbType.Bit) { Value = isStartOfModule },
                new SqlParameter("@isEndOfModule", SqlDbType.Bit) { Value = isEndOfModule },
                new SqlParameter("@hasElearning", SqlDbType.Bit) { Value = hasElearning }
            };
            DbProcedures.Execute("sp_ApplyItemToModule", parms);
        }

        /// <summary>
        /// Takes the item out of the module.
        /// </summary>
        public void RemoveItemFromModule(Guid moduleId, Guid itemId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId },
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId }
            };
            DbProcedures.Execute("sp_RemoveItemFromModule", parms);
        }

        /// <summary>
        /// Forgets the cached data of <paramref name="itemId"/> (a module, or an item in modules): the module row, and the item lists of the
        /// modules that are or contain the item, for <paramref name="userId"/> (null: for all users).
        /// </summary>
        public void InvalidateModuleCache(int? userId, Guid itemId)
        {
            DataRow removedRow;
            _moduleCache.TryRemove(itemId, out removedRow);

            foreach (var entry in _moduleItemsCache.ToList())
            {
                if (userId.HasValue && entry.Key.Item2 != userId.Value)
                {
                    continue;
                }

                bool concernsItem = entry.Key.Item1 == itemId
                    || (entry.Value.Columns.Contains("item_id")
                        && entry.Value.AsEnumerable().Any(row => !row.IsNull("item_id") && (Guid)row["item_id"] == itemId));
                if (concernsItem)
                {
                    DataTable removedTable;
                    _moduleItemsCache.TryRemove(entry.Key, out removedTable);
                }
            }
        }

        /// <summary>
        /// Whether the user can't start the module item yet because preconditions of its module are not met; null when that can't be told.
        /// </summary>
        public bool? IsModuleItemBlockedByPrecondition(int userID, Guid moduleItem_id)
        {
            const string sp = "sp_IsModuleItemBlockedByPrecondition";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userID },
                new SqlParameter("@moduleItem_id", SqlDbType.UniqueIdentifier) { Value = moduleItem_id }
            };
            using (var dbAccess = new DbAccess())
            {
                object result = dbAccess.ExecuteScalar(sp, parms);
                if (result == null || result == DBNull.Value)
                {
                    return null;
                }
                return Convert.ToBoolean(result);
            }
        }

        /// <summary>
        /// The preconditions the user has not met yet that block the module item (moduleTitleForLearners, itemTitleForLearners, ...),
        /// ordered by module; <paramref name="module_id"/>: only in this module (null: in all modules of the mandator).
        /// </summary>
        public DataTable GetBlockingModuleItems(Guid mandator_id, Guid? module_id, int userID, Guid moduleItem_id)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandator_id },
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = (object)module_id ?? DBNull.Value },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userID },
                new SqlParameter("@moduleItem_id", SqlDbType.UniqueIdentifier) { Value = moduleItem_id }
            };
            return DbProcedures.GetTable("sp_GetBlockingModuleItems", parms);
        }

        /// <summary>
        /// The list of the module's items (titles for learners) for the placeholder of module notifications, one item a line.
        /// </summary>
        public string FillModuleItemsPlaceholder(Guid mandatorId, Guid moduleId, int userId, LineSeparator lineSeparator)
        {
            Mandator mandator = BOMandator.GetMandator(mandatorId);
            DataTable items = GetModuleItems(mandatorId, mandator.TrainingsMultiMandator, null, mandator.CombineModules, moduleId, userId);

            IEnumerable<string> titles = items.AsEnumerable()
                .OrderBy(row => row.Table.Columns.Contains("sortOrder") && !row.IsNull("sortOrder") ? Convert.ToInt32(row["sortOrder"]) : 0)
                .Select(row => row.Table.Columns.Contains("titleForLearners") && !row.IsNull("titleForLearners")
                    ? row["titleForLearners"].ToString()
                    : row.Table.Columns.Contains("title") ? row["title"].ToString() : string.Empty)
                .Where(title => !string.IsNullOrEmpty(title));

            if (lineSeparator == LineSeparator.Html)
            {
                return string.Join("<br />", titles.Select(System.Web.HttpUtility.HtmlEncode));
            }
            return string.Join(Environment.NewLine, titles);
        }

        /// <summary>
        /// Sets the version of the module's item list to the current versions of its items.
        /// </summary>
        public static void UpdateModuleItemsVersion(Guid moduleId)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId } };
            DbProcedures.Execute("sp_UpdateModuleItemsVersion", parms);
        }

        /// <summary>
        /// Whether items of the module depend on preconditions in it.
        /// </summary>
        public static bool ModuleHasDependency(Guid moduleId)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId } };
            using (var dbAccess = new DbAccess())
            {
                object result = dbAccess.ExecuteScalar("sp_ModuleHasDependency", parms);
                return result != null && result != DBNull.Value && Convert.ToBoolean(result);
            }
        }

        /// <summary>
        /// How the module is shown to learners (<see cref="ModuleViewMode"/> as a number).
        /// </summary>
        public static Result<int> GetViewMode(Guid moduleId)
        {
            const string sp = "sp_GetModuleViewMode";
            var parms = new List<SqlParameter> { new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId } };
            try
            {
                using (var dbAccess = new DbAccess())
                {
                    object result = dbAccess.ExecuteScalar(sp, parms);
                    if (result == null || result == DBNull.Value)
                    {
                        return Result.Fail<int>($"No view mode for module '{moduleId}'");
                    }
                    return Result.Ok(Convert.ToInt32(result));
                }
            }
            catch (SqlException ex)
            {
                var errMsg = $"SQL Exception occurred when executing '{sp}'";
                log.Error(errMsg, ex);
                return Result.Fail<int>(errMsg);
            }
        }

        private static DataRow SelectModule(Guid moduleId, int? version)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId },
                new SqlParameter("@version", SqlDbType.Int) { Value = (object)version ?? DBNull.Value }
            };
            DataTable table = DbProcedures.GetTable("sp_GetModule", parms);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }
    }
}
