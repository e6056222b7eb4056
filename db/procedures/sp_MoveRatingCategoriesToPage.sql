-- sp_MoveRatingCategoriesToPage @categoryIdList typeGuidList, @pageIndex, @mandatorId, @isMultiMandator, @globalFilter1, @globalFilter2, @lastModifiedByFilter1, @lastModifiedByFilter2, @itemTypeFilter typeIntList, @languageId, @fallbackLanguageId: moves the given rating categories of the mandator (all when multi-mandator), in their order, before the category at the position @pageIndex (0-based; the call names no page size, so the first row of the target page) of the list the filters give (title, who changed it last, item types; as sp_SelectRatingCategories), or after the last one; returns the moved ones (id, title in the language, else the fallback)
DROP TABLE IF EXISTS temp.rcPage;
CREATE TEMP TABLE rcPage AS
SELECT c.id, c.titleId, c.sortOrder, c.id IN (SELECT id FROM @categoryIdList) AS moved,
    (SELECT text FROM tblResources WHERE id = c.titleId AND language_id IN (@languageId, @fallbackLanguageId) ORDER BY language_id = @languageId DESC LIMIT 1) AS title,
    (SELECT firstname || ' ' || lastname FROM tableUsers WHERE intUserCn = ifnull(c.modifiedBy, c.createdBy)) AS lastModifiedBy,
    (NOT EXISTS (SELECT 1 FROM @itemTypeFilter) OR EXISTS (SELECT 1 FROM tblRatingCategoriesItemTypes t JOIN @itemTypeFilter f ON f.id = t.itemType_id WHERE t.category_id = c.id)) AS ofItemTypes
FROM tblRatingCategories c
WHERE c.deleted IS NULL AND (@isMultiMandator = 1 OR c.mandator_id = @mandatorId);
SELECT (SELECT p.sortOrder FROM rcPage p
    WHERE p.moved = 0 AND p.ofItemTypes = 1 AND (@globalFilter1 IS NULL OR p.title LIKE @globalFilter1) AND (@globalFilter2 IS NULL OR p.title LIKE @globalFilter2)
      AND (@lastModifiedByFilter1 IS NULL OR p.lastModifiedBy LIKE @lastModifiedByFilter1) AND (@lastModifiedByFilter2 IS NULL OR p.lastModifiedBy LIKE @lastModifiedByFilter2)
    ORDER BY p.sortOrder, p.id LIMIT 1 OFFSET @pageIndex) AS [@before];
UPDATE tblRatingCategories SET sortOrder = (SELECT 1 + count(*) FROM rcPage o, rcPage c WHERE c.id = tblRatingCategories.id
    AND (CASE WHEN o.moved = 1 THEN ifnull(@before, 1e9) - 0.5 ELSE o.sortOrder END, o.moved, o.sortOrder, o.id)
      < (CASE WHEN c.moved = 1 THEN ifnull(@before, 1e9) - 0.5 ELSE c.sortOrder END, c.moved, c.sortOrder, c.id))
WHERE id IN (SELECT id FROM rcPage) AND EXISTS (SELECT 1 FROM rcPage WHERE moved = 1);
SELECT CAST(id AS uniqueidentifier) AS id, CAST(title AS nvarchar) AS title FROM rcPage WHERE moved = 1 ORDER BY sortOrder, id;
