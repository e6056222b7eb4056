using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Education offers (curricula) and their modules.
    /// </summary>
    [ComVisible(true)]
    public class BOEduOffer : IEduOfferData
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOEduOffer));

        private static readonly BOEduOffer _instance = new BOEduOffer();

        /// <summary>
        /// Kind of education offer a statistic is restricted to (@itemFilter, @eduOfferType).
        /// </summary>
        public enum CurriculumFilterType
        {
            /// <summary>no restriction</summary>
            All = 0
        }

        protected BOEduOffer()
        {
        }

        public static BOEduOffer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The education offer (row of sp_GetEduOffer); null if there is no such education offer.
        /// </summary>
        public DataRow SelectByID(string eduOfferId, int currentUserId)
        {
            DataTable table = GetTable("sp_GetEduOffer", new List<SqlParameter>
            {
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = new Guid(eduOfferId) },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserId }
            });
            return table != null && table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// True if the user may not (yet) start the education offer, e.g. because of a precondition or a time restriction.
        /// </summary>
        public bool IsEduOfferBlockedForUser(Guid eduOfferId, int userId)
        {
            const string sp = "sp_IsEduOfferBlockedForUser";
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = eduOfferId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId }
            };
            using (var db = new DbAccess())
            {
                object result = db.ExecuteScalar(sp, parameters);
                return result != null && result != DBNull.Value && Convert.ToInt32(result) != 0;
            }
        }

        /// <summary>
        /// The modules of the education offer (columns SeminarGuid, title, Applied, ...).
        /// </summary>
        /// <param name="mandatorId">mandator of the education offer</param>
        /// <param name="eduOfferId">id of the education offer</param>
        /// <param name="currentUserId">user who reads (authorization of the modules)</param>
        /// <param name="filter">title filter, null for all</param>
        /// <param name="includeNotApplied">true: also the modules that are not assigned to the education offer (Applied = 0)</param>
        /// <param name="onlyPublished">true: only published modules</param>
        public DataTable GetEduOfferModules(Guid mandatorId, string eduOfferId, int currentUserId, string filter = null, bool includeNotApplied = false, bool onlyPublished = false)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = new Guid(eduOfferId) },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserId },
                new SqlParameter("@filter", SqlDbType.NVarChar) { Value = string.IsNullOrEmpty(filter) ? (object)DBNull.Value : DbUtil.WildcardSearch(filter) },
                new SqlParameter("@includeNotApplied", SqlDbType.Bit) { Value = includeNotApplied },
                new SqlParameter("@onlyPublished", SqlDbType.Bit) { Value = onlyPublished }
            };
            return GetTable("sp_GetEduOfferModules", parameters);
        }

        /// <summary>
        /// Assigns a module to an education offer.
        /// </summary>
        public void ApplyModuleToEduOffer(EduOfferModule eduOfferModule)
        {
            if (eduOfferModule == null)
                throw new ArgumentNullException("eduOfferModule");

            DbProcedures.Execute("sp_ApplyModuleToEduOffer", new List<SqlParameter>
            {
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = eduOfferModule.EduOfferId },
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = eduOfferModule.ModuleId },
                new SqlParameter("@sortOrder", SqlDbType.Int) { Value = eduOfferModule.SortOrder },
                new SqlParameter("@isPrecondition", SqlDbType.Bit) { Value = eduOfferModule.IsPrecondition },
                new SqlParameter("@dependsOnPreconditions", SqlDbType.Bit) { Value = eduOfferModule.DependsOnPreconditions }
            });
        }

        /// <summary>
        /// Removes a module from an education offer.
        /// </summary>
        public void RemoveModuleFromEduOffer(Guid moduleId, Guid eduOfferId)
        {
            DbProcedures.Execute("sp_RemoveModuleFromEduOffer", new List<SqlParameter>
            {
                new SqlParameter("@module_id", SqlDbType.UniqueIdentifier) { Value = moduleId },
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = eduOfferId }
            });
        }

        /// <summary>
        /// Sets the modules (seminars) of an education offer: assigns the new ones, removes the others, keeps the order.
        /// </summary>
        /// <returns>return value of the stored procedure (0: success)</returns>
        public int ApplySeminarsToEduOffer(string eduOfferId, List<Guid> seminarIds)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = new Guid(eduOfferId) },
                DbUtil.Param("@seminar_ids", (IEnumerable<KeyValuePair<Guid, int>>)ToSortedList(seminarIds))
            };
            using (var db = new DbAccess())
            {
                int result = db.Execute("sp_ApplySeminarsToEduOffer", parameters);
                if (result != 0)
                    log.WarnFormat("sp_ApplySeminarsToEduOffer returned {0} for education offer {1}", result, eduOfferId);
                return result;
            }
        }

        /// <summary>
        /// Creates a new version of the module assignments of an education offer (after they were changed).
        /// </summary>
        public static void UpdateEduOfferModulesVersion(Guid eduOfferId)
        {
            DbProcedures.Execute("sp_UpdateEduOfferModulesVersion", new List<SqlParameter>
            {
                new SqlParameter("@eduOffer_id", SqlDbType.UniqueIdentifier) { Value = eduOfferId }
            });
        }

        /// <summary>
        /// The education offer in the given version (the current version if <paramref name="version"/> is null); null if there is none.
        /// </summary>
        public EduOffer GetEduOffer(Guid id, IAppUser appUser, int? version)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.QueryFirstOrDefault<EduOffer>("sp_GetEduOfferVersion", new { id, version },
                    commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
            }
        }

        /// <summary>
        /// Saves the education offer as a new temporary version (committed by the versioning).
        /// </summary>
        public Result<EduOffer> CreateTempVersion(EduOffer eduOffer)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = eduOffer.Id },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = eduOffer.MandatorId },
                new SqlParameter("@sortOrder", SqlDbType.Int) { Value = (object)eduOffer.SortOrder ?? DBNull.Value },
                new SqlParameter("@isMandatory", SqlDbType.Int) { Value = (int)eduOffer.IsMandatory },
                new SqlParameter("@weight", SqlDbType.Int) { Value = (object)eduOffer.Weight ?? DBNull.Value }
            };
            return DbVersionData.CreateTempVersion("sp_CreateEduOfferTempVersion", parameters, eduOffer.Version, eduOffer, version => eduOffer.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.EduOffers, "id").Success;
        }

        private static List<KeyValuePair<Guid, int>> ToSortedList(List<Guid> ids)
        {
            var result = new List<KeyValuePair<Guid, int>>();
            if (ids != null)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    result.Add(new KeyValuePair<Guid, int>(ids[i], i + 1));
                }
            }
            return result;
        }

        private static DataTable GetTable(string sp, List<SqlParameter> parameters)
        {
            using (var db = new DbAccess())
            {
                DataSet ds;
                int result = db.GetDataSetRows(out ds, sp, parameters);
                if (result != 0)
                    throw new DatabaseException(sp, result);
                return ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
        }
    }
}
