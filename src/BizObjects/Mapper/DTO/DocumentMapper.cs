/*
 * Converts between the admin-tool document view model and the Document DTO and reports failure
 * through a Result instead of throwing. The view-to-DTO direction fills defaults for missing
 * values and stamps the caller's mandator id. The reverse direction merges an optional Item DTO,
 * mapped by ItemMapper, with optional document-specific fields.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class DocumentMapper
    {
        public static Result<Document> MapViewToDto(DocumentModel model, Guid mandatorId)
        {

            if (model == null)
            {
                return Result.Fail<Document>("Can't map from a null model");
            }

            // Missing view values get fixed defaults: a document without Id gets Guid.Empty, a
            // missing Weight becomes 0 and a missing Version becomes 1. MandatorId comes from the
            // argument, never from the model.
            var dto = new Document
            {
                Id = model.Id ?? Guid.Empty,
                MandatorId = mandatorId,

                FolderName = model.FolderName,
                Href = model.Href,
                Weight = model.Weight ?? 0,
                Version = model.Version ?? 1,
                ImportedDate = model.ImportedDate,
                ImportedByUserId = model.ImportedByUserId,
                ReadConfirmation = model.ReadConfirmation,
                EmailAddresses = model.EmailAddresses,
                SendReadConfirmationMail = model.SendReadConfirmationMail
            };

            return Result.Ok(dto);
        }

        public static Result<DocumentModel> MapDtoToView(Document documentDto, Item itemDto)
        {

            // Either source alone is enough, so mapping fails only when both are null.
            if (documentDto == null && itemDto == null)
            {
                return Result.Fail<DocumentModel>("Both source DTOs are null, mapping failed.");
            }

            var model = new DocumentModel();

            var itemMapResult =
                itemDto != null
                ? ItemMapper.MapDtoToView((Item)itemDto)
                : null;

            if (itemMapResult != null)
            {
                if (itemMapResult.Failure)
                {
                    return Result.Fail<DocumentModel>("Item mapping failed");
                }

                // This runs before the document fields are assigned below, so those assignments
                // override anything this call set on the same properties.
                WELRODOR.Utils.Reflection.CopyProperties(itemMapResult.Value, model);
            }
            if (documentDto != null)
            {
                model.FolderName = documentDto.FolderName;
                model.Href = documentDto.Href;
                model.Weight = documentDto.Weight;
                model.ImportedDate = documentDto.ImportedDate;
                model.ImportedByUserId = documentDto.ImportedByUserId;
                model.ReadConfirmation = documentDto.ReadConfirmation;
                model.EmailAddresses = documentDto.EmailAddresses;
                model.SendReadConfirmationMail = documentDto.SendReadConfirmationMail;
            }
            return Result.Ok(model);
        }
    }
}
