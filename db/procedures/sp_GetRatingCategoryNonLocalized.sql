-- sp_GetRatingCategoryNonLocalized @categoryId: a rating category with the ids of its texts and who created/changed/deleted it
SELECT c.id, c.mandator_id, c.titleId AS localizedTitleId, c.titleForLearnersId AS localizedTitleForLearnersId,
    c.descriptionId AS localizedDescriptionId, c.isCommentPossible, c.sortOrder,
    c.created, cu.firstname || ' ' || cu.lastname AS createdBy, c.createdBy AS createdByUserId,
    c.modified, mu.firstname || ' ' || mu.lastname AS modifiedBy, c.modifiedBy AS modifiedByUserId,
    c.deleted, du.firstname || ' ' || du.lastname AS deletedBy, c.deletedBy AS deletedByUserId
FROM tblRatingCategories c
LEFT JOIN tableUsers cu ON cu.intUserCn = c.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = c.modifiedBy
LEFT JOIN tableUsers du ON du.intUserCn = c.deletedBy
WHERE c.id = @categoryId;
