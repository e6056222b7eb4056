/*
 * Loads documents and their item data by id or by folder name, and manages temporary versions of
 * them. The read-status query uses Dapper directly and falls back to a default object when no row
 * comes back. Document lookups go through DbProcedures.QueryWithItem and DocumentMapper, and
 * return null when nothing is found or the mapping fails. The two short GetDocument overloads pass
 * null for the missing key and for the version to the full overload. Temporary versions are
 * created through DbVersionData with a callback that sets the document's Version, and removed from
 * tblDocuments by id and version.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Documents (table tblDocuments) with their item data.
    /// </summary>
    [ComVisible(true)]
    public class BODocuments : IDocumentData
    {
        /// <summary>
        /// Written to only when mapping a loaded document to its view model fails.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BODocuments));

        /// <summary>
        /// The read confirmation setting of a document and the status of the user in it.
        /// </summary>
        [ComVisible(true)]
        public class DocumentStatusAndReadConfirmationData
        {
            /// <summary>
            /// Dapper fills these properties from result columns whose names match.
            /// </summary>
            public bool ReadConfirmation { get; set; }
            public int ItemStatus { get; set; }
        }

        /// <summary>
        /// Reads the read-confirmation flag of the document and the user's status in it.
        /// </summary>
        public static DocumentStatusAndReadConfirmationData GetDocumentStatusAndReadConfirmationData(int userId, Guid documentId)
        {
            const string sp = "sp_GetDocumentStatusAndReadConfirmation";

            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // With no row, a new object is returned, so callers get ReadConfirmation false and
                // ItemStatus 0 instead of null.
                return connection.QueryFirstOrDefault<DocumentStatusAndReadConfirmationData>(sp,
                           new { user_id = userId, document_id = documentId },
                           commandType: CommandType.StoredProcedure,
                           commandTimeout: Database.CommandTimeout)
                       ?? new DocumentStatusAndReadConfirmationData();
            }
        }

        /// <summary>
        /// Looks up the current version by folder name only; the id is passed as null.
        /// </summary>
        public DocumentModel GetDocument(string folderName, Guid mandatorId, int userId)
        {
            return GetDocument(null, folderName, mandatorId, userId, null);
        }

        /// <summary>
        /// Looks up the current version by id only; the folder name is passed as null.
        /// </summary>
        public DocumentModel GetDocument(Guid? id, Guid mandatorId, int userId)
        {
            return GetDocument(id, null, mandatorId, userId, null);
        }

        /// <summary>
        /// A null version asks the procedure for the current one; either the id or the folder name
        /// may be null.
        /// </summary>
        public DocumentModel GetDocument(Guid? id, string folderName, Guid mandatorId, int userId, int? version)
        {
            const string sp = "sp_GetDocument";

            Item item;
            // The anonymous object's property names become the procedure's parameter names, so
            // renaming one changes the parameter sent.
            Document document = DbProcedures.QueryWithItem<Document>(sp,
                new { id, folderName, mandator_id = mandatorId, user_id = userId, version }, out item);

            if (document == null)
            {
                return null;
            }

            // Combines the document row with its item row into the DocumentModel the callers use.
            var mapResult = DocumentMapper.MapDtoToView(document, item);
            if (mapResult.Failure)
            {
                // A mapping failure is logged with the document id and then hidden from the caller
                // as a null result.
                log.ErrorFormat("Mapping the document '{0}' failed: {1}", document.Id, mapResult.Error);
                return null;
            }
            return mapResult.Value;
        }

        public Result<Document> CreateTempVersion(Document document)
        {
            // The lambda lets the versioning code set the new version number on the document that
            // was passed in.
            return DbVersionData.CreateTempVersion("sp_CreateDocumentTempVersion", new
            {
                id = document.Id,
                mandator_id = document.MandatorId,
                folderName = document.FolderName,
                href = document.Href,
                weight = document.Weight,
                importedDate = document.ImportedDate,
                importedBy_user_id = document.ImportedByUserId,
                readConfirmation = document.ReadConfirmation,
                emailAddresses = document.EmailAddresses,
                sendReadConfirmationMail = document.SendReadConfirmationMail
            }, document.Version, document, version => document.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            // Only the success flag of the result is returned; any error detail is dropped.
            return DbVersionData.DeleteTempVersion(id, version, "tblDocuments", "id").Success;
        }
    }
}
