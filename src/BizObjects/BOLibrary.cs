using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The library (documents and media offered to learners) and the folders the material of the library and of documents is stored in.
    /// </summary>
    [ComVisible(true)]
    public class BOLibrary
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOLibrary));

        /// <summary>
        /// The kind of material; its name is the prefix of the mandator settings "&lt;type&gt;.MaterialFolder" (UNC path) and
        /// "&lt;type&gt;.MaterialUrl" (URL of the same folder).
        /// </summary>
        public enum LibraryType
        {
            Library = 0,
            Documents = 1
        }

        /// <summary>
        /// The place of a library entry's file, from its href: the folders (outermost first) and the file name.
        /// </summary>
        public class LocationInfo
        {
            public LocationInfo(string href)
            {
                string[] parts = (href ?? string.Empty)
                    .Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                File = parts.Length > 0 ? parts[parts.Length - 1] : string.Empty;
                Directory = parts.Take(Math.Max(parts.Length - 1, 0)).ToArray();
            }

            public string[] Directory { get; private set; }

            public string File { get; private set; }
        }

        /// <summary>
        /// The folder (UNC path, without trailing separator) the material of the given type of a mandator is stored in: the mandator
        /// setting "&lt;type&gt;.MaterialFolder" (of the default mandator for Guid.Empty).
        /// </summary>
        /// <exception cref="ConfigurationErrorsException">The setting is missing.</exception>
        public static string GetMaterialFolderAsUnc(LibraryType libraryType, Guid mandatorId)
        {
            Mandator mandator = mandatorId == Guid.Empty ? BOMandator.DefaultMandator : BOMandator.GetMandator(mandatorId);
            return GetRequiredSetting(mandator, libraryType + ".MaterialFolder").TrimEnd('/', '\\');
        }

        /// <summary>
        /// The URL (with trailing slash) the material of the given type of the user's mandator is served from: the mandator setting
        /// "&lt;type&gt;.MaterialUrl"; a path without scheme and host is completed with the host of the request.
        /// </summary>
        /// <exception cref="ConfigurationErrorsException">The setting is missing.</exception>
        public static string GetMaterialFolderAsUrl(LibraryType libraryType, AppUser user, string host)
        {
            string url = GetRequiredSetting(user.Mandator, libraryType + ".MaterialUrl").Replace('\\', '/');
            if (!url.Contains("://"))
            {
                url = string.Format("https://{0}/{1}", host, url.TrimStart('/'));
            }
            return url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>
        /// The library entry with the given id as the user sees it, in the given language (null: the user's language); null when there is none.
        /// </summary>
        public static DataRow SelectSingle(Guid id, AppUser user, int? languageId = null)
        {
            const string sp = "sp_GetLibraryEntry";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = user.MandantId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = user.UserId },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = languageId ?? user.LanguageId }
            };

            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                List<DataRow> rows = dataSet.ExtractDataRows(returnValue);
                if (rows == null || rows.Count == 0)
                {
                    log.WarnFormat("{0} returned no row for library entry '{1}', return value {2}", sp, id, returnValue);
                    return null;
                }
                return rows[0];
            }
        }

        /// <summary>
        /// Adds a library entry for the material in <paramref name="folderName"/>.
        /// </summary>
        /// <param name="categoryIds">further categories of the entry (besides media and topic)</param>
        /// <param name="targetGroups">the ids of the target groups the entry is meant for, separated by commas</param>
        public static void Import(LibraryType libraryType, string folderName, string title, string href, string description, string titleForLearners,
            Guid? mediaId, Guid? topicId, List<Guid> categoryIds, Guid mandatorId, int userId, string targetGroups, int? weight, int? languageId)
        {
            var parms = EntryParameters(libraryType, href, description, title, titleForLearners, mediaId, topicId, categoryIds, targetGroups,
                mandatorId, userId, weight, languageId);
            parms.Add(new SqlParameter("@folderName", SqlDbType.NVarChar) { Value = (object)folderName ?? DBNull.Value });
            DbProcedures.Execute("sp_ImportLibraryEntry", parms);
        }

        /// <summary>
        /// Changes the library entry <paramref name="id"/>.
        /// </summary>
        /// <param name="categoryIds">further categories of the entry (besides media and topic)</param>
        /// <param name="targetGroups">the ids of the target groups the entry is meant for, separated by commas</param>
        public static void Update(LibraryType libraryType, Guid id, string href, string description, string title, string titleForLearners,
            Guid? mediaId, Guid? topicId, List<Guid> categoryIds, string targetGroups, Guid mandatorId, int userId, int? weight, int? languageId)
        {
            var parms = EntryParameters(libraryType, href, description, title, titleForLearners, mediaId, topicId, categoryIds, targetGroups,
                mandatorId, userId, weight, languageId);
            parms.Add(new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id });
            DbProcedures.Execute("sp_UpdateLibraryEntry", parms);
        }

        private static List<SqlParameter> EntryParameters(LibraryType libraryType, string href, string description, string title,
            string titleForLearners, Guid? mediaId, Guid? topicId, List<Guid> categoryIds, string targetGroups, Guid mandatorId, int userId,
            int? weight, int? languageId)
        {
            return new List<SqlParameter>
            {
                new SqlParameter("@libraryType", SqlDbType.Int) { Value = (int)libraryType },
                new SqlParameter("@href", SqlDbType.NVarChar) { Value = (object)href ?? DBNull.Value },
                new SqlParameter("@description", SqlDbType.NVarChar) { Value = (object)description ?? DBNull.Value },
                new SqlParameter("@title", SqlDbType.NVarChar) { Value = (object)title ?? DBNull.Value },
                new SqlParameter("@titleForLearners", SqlDbType.NVarChar) { Value = (object)titleForLearners ?? DBNull.Value },
                new SqlParameter("@media_id", SqlDbType.UniqueIdentifier) { Value = (object)mediaId ?? DBNull.Value },
                new SqlParameter("@topic_id", SqlDbType.UniqueIdentifier) { Value = (object)topicId ?? DBNull.Value },
                DbUtil.Param("@category_ids", categoryIds ?? new List<Guid>()),
                new SqlParameter("@targetGroups", SqlDbType.NVarChar) { Value = targetGroups ?? string.Empty },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@weight", SqlDbType.Int) { Value = (object)weight ?? DBNull.Value },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = (object)languageId ?? DBNull.Value }
            };
        }

        private static string GetRequiredSetting(Mandator mandator, string name)
        {
            string value = mandator.GetSetting(name);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ConfigurationErrorsException(string.Format("The setting '{0}' of mandator '{1}' is missing.", name, mandator.Name));
            }
            return value.Trim();
        }
    }
}
