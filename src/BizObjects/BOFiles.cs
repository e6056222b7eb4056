using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Files stored in the database (images, media, exports, ...).
    /// </summary>
    [ComVisible(true)]
    public static class BOFiles
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOFiles));

        /// <summary>
        /// Page that delivers a stored file (relative to the application's url root).
        /// </summary>
        private const string FilePage = "Common/GetFile.aspx";

        /// <summary>
        /// Kind of a stored file (@fileClass).
        /// </summary>
        public enum FileClasses
        {
            /// <summary>no file class (no filter)</summary>
            Null = 0,
            /// <summary>temporary file, e.g. an export to download; removed by the clean-up</summary>
            Temporary = 1
        }

        /// <summary>
        /// The url of a stored file.
        /// </summary>
        /// <param name="urlRoot">url root of the application (ending with '/')</param>
        /// <param name="fileId">id of the file</param>
        /// <param name="inline">true: the browser shows the file (e.g. an image); false: it is downloaded</param>
        public static string GetFileURL(string urlRoot, string fileId, bool inline)
        {
            return string.Format("{0}{1}?id={2}{3}", urlRoot ?? string.Empty, FilePage, Uri.EscapeDataString(fileId ?? string.Empty), inline ? "&inline=1" : string.Empty);
        }

        /// <summary>
        /// The url of a stored file that belongs to the business object <paramref name="ownerType"/>
        /// (the page checks the access with the owner).
        /// </summary>
        public static string GetFileURL(Type ownerType, string urlRoot, string fileId, bool inline)
        {
            string url = GetFileURL(urlRoot, fileId, inline);
            return ownerType == null ? url : url + "&owner=" + Uri.EscapeDataString(ownerType.Name);
        }

        /// <summary>
        /// Stores a new file.
        /// </summary>
        /// <returns>id of the new file</returns>
        public static Guid UploadNewFile(Guid mandatorId, string name, string originalFileName, string description, string mimeType,
            FileClasses fileClass, byte[] content, string folder, int userId)
        {
            const string sp = "sp_UploadNewFile";
            Guid fileId = Guid.NewGuid();
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = fileId },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@name", SqlDbType.NVarChar) { Value = (object)name ?? DBNull.Value },
                new SqlParameter("@originalFileName", SqlDbType.NVarChar) { Value = (object)originalFileName ?? DBNull.Value },
                new SqlParameter("@description", SqlDbType.NVarChar) { Value = (object)description ?? DBNull.Value },
                new SqlParameter("@mimeType", SqlDbType.NVarChar) { Value = (object)mimeType ?? DBNull.Value },
                new SqlParameter("@fileClass", SqlDbType.Int) { Value = (int)fileClass },
                new SqlParameter("@content", SqlDbType.VarBinary, -1) { Value = (object)content ?? DBNull.Value },
                new SqlParameter("@size", SqlDbType.BigInt) { Value = content != null ? content.LongLength : 0L },
                new SqlParameter("@folder", SqlDbType.NVarChar) { Value = (object)folder ?? DBNull.Value },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId }
            };

            DbProcedures.Execute(sp, parameters);

            log.DebugFormat("File '{0}' ({1} bytes) stored as {2}", name, content != null ? content.Length : 0, fileId);
            return fileId;
        }

        /// <summary>
        /// The stored file (columns id, name, originalFileName, mimeType, size, content, ...); null if there is no such file.
        /// </summary>
        public static DataRow SelectFile(Guid fileId)
        {
            const string sp = "sp_GetFile";
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = fileId }
            };

            return DbProcedures.GetFirstRow(sp, parameters);
        }

        /// <summary>
        /// The stored file with its content as base64 string; all null if there is no such file.
        /// </summary>
        public static void SelectFile(Guid fileId, out string contentType, out string fileName, out string fileData)
        {
            byte[] content;
            int fileSize;
            SelectFile(fileId, out fileName, out contentType, out content, out fileSize);
            fileData = content != null ? Convert.ToBase64String(content) : null;
        }

        /// <summary>
        /// The stored file; all null (size 0) if there is no such file.
        /// </summary>
        public static void SelectFile(Guid fileId, out string originalFileName, out string contentType, out byte[] fileData, out int fileSize)
        {
            DataRow row = SelectFile(fileId);
            originalFileName = row == null || row.IsNull("originalFileName") ? null : row["originalFileName"].ToString();
            contentType = row == null || row.IsNull("mimeType") ? null : row["mimeType"].ToString();
            fileData = row == null || row.IsNull("content") ? null : (byte[])row["content"];
            fileSize = fileData != null ? fileData.Length : 0;
        }
    }
}
