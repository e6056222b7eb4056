-- sp_CheckRatingCategoriesForDeletion @categoryIdList typeGuidList, @mandatorId, @languageId, @fallbackLanguageId: the titles (in the language, else the fallback) of the given categories that users of the mandator have already rated in (their ratings go with the category: the deletion asks first)
SELECT (SELECT text FROM tblResources WHERE id = c.titleId AND language_id IN (@languageId, @fallbackLanguageId)
        ORDER BY language_id = @languageId DESC LIMIT 1) AS title
FROM tblRatingCategories c
WHERE c.id IN (SELECT id FROM @categoryIdList) AND c.deleted IS NULL
  AND EXISTS (SELECT 1 FROM tblUsersItemsRatings r JOIN tableUsers u ON u.intUserCn = r.user_id
      WHERE r.category_id = c.id AND r.deleted IS NULL AND u.mandator_id = @mandatorId)
ORDER BY c.sortOrder;
