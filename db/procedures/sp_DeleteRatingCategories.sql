-- sp_DeleteRatingCategories @categoryIdList typeGuidList, @deletingUserId, @mandatorId, @isMultiMandator, @languageId, @fallbackLanguageId: marks the given rating categories of the mandator (any when multi-mandator) deleted (the users' ratings in them stay, shown with the deleted category); returns the deleted ones (id, title in the language, else the fallback)
DROP TABLE IF EXISTS temp.rcDeleted;
CREATE TEMP TABLE rcDeleted AS
SELECT c.id, c.sortOrder, (SELECT text FROM tblResources WHERE id = c.titleId AND language_id IN (@languageId, @fallbackLanguageId)
        ORDER BY language_id = @languageId DESC LIMIT 1) AS title
FROM tblRatingCategories c
WHERE c.id IN (SELECT id FROM @categoryIdList) AND c.deleted IS NULL AND (@isMultiMandator = 1 OR c.mandator_id = @mandatorId);
UPDATE tblRatingCategories SET deleted = getdate(), deletedBy = @deletingUserId WHERE id IN (SELECT id FROM rcDeleted);
SELECT CAST(id AS uniqueidentifier) AS id, CAST(title AS nvarchar) AS title FROM rcDeleted ORDER BY sortOrder;
