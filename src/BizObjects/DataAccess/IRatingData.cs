/*
 * Declares rating category access: reading a category without localization, reading resources by
 * optional id, and reading a category's item types. It also declares creating a category, which
 * returns its new Guid and takes a multi-mandator flag and an exclusion from related items that
 * defaults to false, and updating one for a user.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IRatingData
    {
        Result<RatingCategory> GetRatingCategoryNonLocalized(Guid ratingCategoryId);

        Result<List<Resource>> GetResources(Guid? resourceId);

        Result<List<ItemType>> GetItemTypes(Guid ratingCategoryId);

        Result<Guid> New(RatingCategoryModel ratingCategory, int creatingUserId, bool isMultiMandator, bool excludeCategoryFromRelatedItems = false);

        Result<RatingCategory> Update(RatingCategoryModel ratingCategory, int updatingUserId);
    }
}
