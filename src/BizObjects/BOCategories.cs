using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Categories that library entries are sorted in (topics, media devices).
    /// </summary>
    [ComVisible(true)]
    public class BOCategories
    {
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

            return DbProcedures.GetTable(sp, parms, string.Format("library entry '{0}'", libraryId));
        }
    }
}
