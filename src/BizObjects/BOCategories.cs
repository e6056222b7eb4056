using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Categories that library entries are sorted in (topics, media devices).
    /// </summary>
    [ComVisible(true)]
    public class BOCategories
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOCategories));

        /// <summary>
        /// The area a category belongs to (column categoryType).
        /// </summary>
        public enum CategoryType
        {
            THEMEN = 1
        }

        /// <summary>
        /// What a category classifies (column categoryContentType).
        /// </summary>
        public enum CategoryContentType
        {
            CT_TOPIC = 1,
            CT_DEVICE = 2
        }

        /// <summary>
        /// The categories of the given kind in the given language (id, title, Assigned: not NULL when the library entry is in the category).
        /// </summary>
        public static DataTable SelectByLibraryId(CategoryType categoryType, CategoryContentType contentType, Guid libraryId, int languageId, Guid mandatorId)
        {
            const string sp = "sp_GetCategoriesByLibraryId";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@categoryType", SqlDbType.Int) { Value = (int)categoryType },
                new SqlParameter("@categoryContentType", SqlDbType.Int) { Value = (int)contentType },
                new SqlParameter("@library_id", SqlDbType.UniqueIdentifier) { Value = libraryId },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = languageId },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            };

            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK || dataSet == null || dataSet.Tables.Count == 0)
                {
                    log.WarnFormat("{0} returned {1} for library entry '{2}'", sp, returnValue, libraryId);
                    return new DataTable();
                }
                return dataSet.Tables[0];
            }
        }
    }
}
