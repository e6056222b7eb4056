/*
 * Declares document data access: three ways to look up a DocumentModel for a mandator and user (by
 * folder name, by optional id, or by both with an optional version), plus creating and removing
 * temporary versions.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IDocumentData
    {
        DocumentModel GetDocument(string folderName, Guid mandatorId, int userId);

        DocumentModel GetDocument(Guid? id, Guid mandatorId, int userId);

        DocumentModel GetDocument(Guid? id, string folderName, Guid mandatorId, int userId, int? version);

        Result<Document> CreateTempVersion(Document document);

        bool RemoveTempVersion(Guid id, int version);
    }
}
