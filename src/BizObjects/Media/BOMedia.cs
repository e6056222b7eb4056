using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using log4net;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Media
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOMedia
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lädt die Zeile des Eintrages mit der mandator_id und des Pfads.
        /// </summary>
        /// <param name="mandator_id">Id des Benutzers</param>
        /// <param name="path">Pfad umgeben von /</param>
        /// <returns></returns>
        public static DataRow GetItemRowFromPath(Guid? mandator_id, string path)
        {
            // The connection is closed in finally, so a failing procedure or a null path still
            // releases it.
            DbAccess moDB = new DbAccess();
            try
            {
                List<SqlParameter> poSqlParams = new List<SqlParameter>();

                poSqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
                // The path is passed as a list of segments. "/a/b/" splits into "", "a", "b" and
                // "", so leading and trailing slashes add empty segments.
                poSqlParams.Add(DbUtil.Param("@path", path.Split('/').ToList<string>()));

                DataSet moDataSet = moDB.GetDataSetRows("sp_GetMediaItemFromPath", poSqlParams);

                // Returns null when nothing matches, and callers check for that.
                return moDataSet != null && moDataSet.Tables.Count > 0 && moDataSet.Tables[0].Rows.Count > 0 ? moDataSet.Tables[0].Rows[0] : null;
            }
            finally
            {
                moDB.CloseConnection();
            }
        }

        /// <summary>
        /// Lädt die Zeile des Eintrages mit der gewünschten id.
        /// </summary>
        /// <param name="id">id des Eintrages</param>
        /// <returns></returns>
        public static DataRow GetItemRow(Guid id)
        {
            DbAccess moDB = new DbAccess();
            try
            {
                List<SqlParameter> poSqlParams = new List<SqlParameter>();

                poSqlParams.Add(new SqlParameter("@id", id));

                DataSet moDataSet = moDB.GetDataSetRows("sp_GetMediaItem", poSqlParams);

                // Unlike GetItemRowFromPath, a missing id throws instead of returning null.
                return moDataSet.Tables[0].Rows[0];
            }
            finally
            {
                moDB.CloseConnection();
            }
        }

        /// <summary>
        /// Liefert den Content der angegebenen Datei
        /// </summary>
        /// <param name="mandator_id">Id des Benutzers (==UberUser)</param>
        /// <param name="path">Pfad umgeben von /</param>
        /// <returns></returns>
        public static DataRow GetItemContent(Guid? mandator_id, string path)
        {
            var itemRow = GetItemRowFromPath(mandator_id, path);
            // An unknown path yields null rather than an exception.
            if (itemRow != null)
            {
                return BOFiles.SelectFile(itemRow["file_id"].GetGuid());
            }

            return null;
        }

        /// <summary>
        /// Gets the media id of the item that has the path specified
        /// </summary>
        /// <param name="mandator_id">User's Id</param>
        /// <param name="path">Media path surrounded by /</param>
        /// <returns></returns>
        public static Guid? GetItemIdFromPath(Guid? mandator_id, string path)
        {
            var sqlparams = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator_id),
                DbUtil.Param("@path", path.Split('/').ToList())
            };

            // The using block disposes the DbAccess even if the function call throws.
            using (DbAccess db = new DbAccess())
            {
                return db.ExecuteScalarFunction("dbo.fn_GetMediaItemIdFromPath", sqlparams).GetGuidNullable();
            }
        }

        /// <summary>
        /// Gets the path of the item that has the ID specified
        /// </summary>
        /// <param name="id">Media item id</param>
        /// <param name="file_id">file_id of the item</param>
        /// <param name="separator">Separator</param>
        /// <returns></returns>
        public static string GetItemPathFromId(Guid? id, Guid? file_id, char separator)
        {
            List<SqlParameter> sqlparams = new List<SqlParameter>()
            {
                new SqlParameter("@id", id),
                new SqlParameter("@file_id", file_id),
                new SqlParameter("@separator", separator)
            };

            using (DbAccess db = new DbAccess())
            {
                return db.ExecuteScalarFunction("dbo.fn_GetMediaItemPathFromId", sqlparams).ToString();
            }
        }

        /// <summary>
        /// Enum used by BOMedia.GetChildItems for determining the data structure type requested
        /// </summary>
        public enum MediaStructureType
        {
            /// <summary>
            /// Sent to the procedure as an int, so the member order fixes the values: Both=0,
            /// File=1, Directory=2.
            /// </summary>
            Both,
            File,
            Directory
        }

        /// <summary>
        /// Loads all matched child items from a specific media path
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="folderPath">The parent folder to look for the match</param>
        /// <param name="searchPattern">The pattern to match in database. Use * character to mean any character</param>
        /// <param name="handlerPath">Media handler path</param>
        /// <param name="mediaStructureType"></param>
        public static DataTable GetChildItems(Guid? mandator_id, string folderPath, string searchPattern, string handlerPath, MediaStructureType mediaStructureType, BOFiles.FileClasses? fileClass, string globalSearchValue)
        {
            DbAccess moDB = new DbAccess();
            try
            {
                List<SqlParameter> poSqlParams = new List<SqlParameter>();

                poSqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
                poSqlParams.Add(DbUtil.Param("@parentFolderPath", folderPath.Split('/').ToList<string>()));
                poSqlParams.Add(new SqlParameter("@searchPatterns", searchPattern));
                poSqlParams.Add(new SqlParameter("@mediaStructureType", (int) mediaStructureType));
                // FileClasses.Null counts as no filter. The parameter is then omitted and the
                // procedure's default applies.
                if (fileClass.HasValue && fileClass != BOFiles.FileClasses.Null)
                {
                    poSqlParams.Add(new SqlParameter("@fileClass", (int) fileClass.Value));
                }

                // An empty search value is omitted rather than sent as "".
                if (!String.IsNullOrEmpty(globalSearchValue))
                {
                    poSqlParams.Add(new SqlParameter("@globalSearchValue", globalSearchValue));
                }
                DataSet moDataSet = moDB.GetDataSetRows("sp_GetMediaChildItems", poSqlParams);

                return moDataSet.Tables[0];
            }
            finally
            {
                moDB.CloseConnection();
            }
        }

        /// <summary>
        /// Erzeugt einen neuen Mediaeintrag in der Datenbank in den Verzeichnis des Benutzers. 
        /// Dabei wird auch das angegebene Dokument im Filesystem abgelegt 
        /// und der Content, der Modifizierer und das Modifizierungsdatum als eine Doc-Version neu erstellt.
        /// </summary>
        /// <param name="user">benutzer der das Dokument erstellt</param>
        /// <param name="name">der Dokumentendate</param>
        /// <param name="parentId">id des Parents</param>
        /// <param name="mimeType">der Mime Type des Dokumentes</param>
        /// <param name="isDirectory">1 - directory, 0 - file</param>
        /// <param name="size">die Gröss des Doks in Bytes</param>
        /// <param name="content">byte content</param>
        /// <param name="fileClass">file class</param>
        /// <returns></returns>
        public static string CreateMediaItem(AppUser user, string name, Guid parentId, string mimeType, int isDirectory, long size, byte[] content, BOFiles.FileClasses? fileClass)
        {
            Guid? file_id;

            file_id = null;

            // Any value other than 1 is treated as a file. For files, fileClass must be set, or
            // .Value throws InvalidOperationException.
            if (isDirectory != 1) //File
            {
                // The file is stored before the media row is created, so if sp_CreateMediaItem
                // fails the stored file stays without a media row.
                file_id = BOFiles.UploadNewFile(user.MandantId, name, name, String.Empty, mimeType, fileClass.Value, content, String.Empty, user.UserId);
            }

            DbAccess moDB = new DbAccess();
            try
            {
                List<SqlParameter> poSqlParams = new List<SqlParameter>();

                poSqlParams.Add(new SqlParameter("@mandator_id", user.MandantId));
                poSqlParams.Add(new SqlParameter("@name", name));
                poSqlParams.Add(new SqlParameter("@parent_id", parentId));
                poSqlParams.Add(new SqlParameter("@mimeType", mimeType));
                poSqlParams.Add(new SqlParameter("@isDirectory", isDirectory));
                poSqlParams.Add(new SqlParameter("@size", size));
                // Stays null for directories, which have no stored file.
                poSqlParams.Add(new SqlParameter("@file_id", file_id));

                moDB.GetDataSetRows("sp_CreateMediaItem", poSqlParams);

                // Always returns an empty string on success. Failures surface as exceptions.
                return "";
            }
            finally
            {
                moDB.CloseConnection();
            }
        }

        /// <summary>
        /// Löscht das angegebenen Dokument physisch in Filesystem
        /// </summary>
        /// <param name="mandator_id">Id des Mandanten</param>
        /// <param name="path">pfad des Dokumentes</param>
        /// <returns></returns>
        public static void DeleteMediaItem(Guid mandator_id, string path)
        {
            DataRow itemRow = GetItemRowFromPath(mandator_id, path);

            // An unknown path is a silent no-op.
            if (itemRow == null)
            {
                return;
            }
            DbAccess moDB = new DbAccess();
            try
            {
                List<SqlParameter> poSqlParams = new List<SqlParameter>();

                poSqlParams.Add(new SqlParameter("@id", itemRow["id"].GetGuid()));

                // Any non-zero result from Execute counts as failure. Throwing inside try still
                // lets finally close the connection.
                if (moDB.Execute("sp_DeleteMediaItemPhysical", poSqlParams) != 0)
                {
                    throw new Exception(String.Format("sp_DeleteMediaItemPhysical failed for media id='{0}'", itemRow["id"]));
                }
            }
            finally
            {
                moDB.CloseConnection();
            }
        }

        public static void UpdateMediaItem(Guid id, Guid parent_d, string name)
        {
            DbAccess moDB = new DbAccess();
            try
            {
                List<SqlParameter> poSqlParams = new List<SqlParameter>();

                poSqlParams.Add(new SqlParameter("@id", id));
                // The name "@parent_d" is sent exactly as spelled here.
                poSqlParams.Add(new SqlParameter("@parent_d", parent_d));
                poSqlParams.Add(new SqlParameter("@name", name));

                if (moDB.Execute("sp_UpdateMediaItem", poSqlParams) != 0)
                {
                    throw new Exception(String.Format("sp_UpdateMediaItem failed for media id='{0}'", id));
                }
            }
            finally
            {
                moDB.CloseConnection();
            }
        }
    }
}
