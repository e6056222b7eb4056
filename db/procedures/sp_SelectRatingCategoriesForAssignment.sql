-- sp_SelectRatingCategoriesForAssignment @itemType_id, @languageId, @assignedRatingCategories typeGuidList, @mandatorId: the rating categories of the item type (the mandator's and those of all mandators; all when no mandator is given) for the item's choice: id, title in the language, whether it is among the assigned ones, whether it is read-only (a category of all mandators, when a mandator chooses), its sort order and the item type
SELECT c.id, (SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @languageId) AS title,
    CAST(c.id IN (SELECT id FROM @assignedRatingCategories) AS bit) AS isAssigned, CAST(c.mandator_id IS NULL AND @mandatorId IS NOT NULL AS bit) AS isReadOnly,
    c.sortOrder, t.itemType_id AS itemType
FROM tblRatingCategories c
JOIN tblRatingCategoriesItemTypes t ON t.category_id = c.id AND t.itemType_id = @itemType_id
WHERE c.deleted IS NULL AND (@mandatorId IS NULL OR c.mandator_id IS NULL OR c.mandator_id = @mandatorId)
ORDER BY c.sortOrder;
