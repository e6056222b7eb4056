/*
 * Turns an education-offer view model into an EduOffer DTO and returns a failed Result for a null
 * model.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.BizObjects.Model;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
    [ComVisible(true)]
    public static class EduOfferMapper
    {
        public static Result<EduOffer> MapViewToDto(EduOfferModel model)
        {

            if (model == null)
            {
                return Result.Fail<EduOffer>("Can't map from a null model");
            }

            // A missing Id becomes Guid.Empty and a missing Version becomes 1. SortOrder,
            // IsMandatory and Weight are copied unchanged.
            var dto = new EduOffer
            {
                Id = model.Id ?? Guid.Empty,

                MandatorId = model.MandatorId,
                
                Version = model.Version ?? 1,
                SortOrder = model.SortOrder,
                IsMandatory = model.IsMandatory,
                Weight = model.Weight,
            };

            return Result.Ok(dto);
        }
    }
}
