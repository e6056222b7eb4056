-- sp_ReorderRatingCategories @categoryIdList typeGuidList, @sortIndex, @mandatorId, @isMultiMandator, @languageId, @fallbackLanguageId: moves the given rating categories of the mandator (all when multi-mandator), in their order, to the position @sortIndex (0-based) of its categories' sort order, the others keeping theirs; returns the moved ones (id, title in the language, else the fallback)
DROP TABLE IF EXISTS temp.rcOrder;
CREATE TEMP TABLE rcOrder AS
SELECT c.id, c.titleId, c.id IN (SELECT id FROM @categoryIdList) AS moved,
    (SELECT count(*) FROM tblRatingCategories o WHERE o.deleted IS NULL AND (@isMultiMandator = 1 OR o.mandator_id = @mandatorId)
        AND (o.id IN (SELECT id FROM @categoryIdList)) = (c.id IN (SELECT id FROM @categoryIdList))
        AND (o.sortOrder < c.sortOrder OR (o.sortOrder = c.sortOrder AND o.id < c.id))) AS rank
FROM tblRatingCategories c
WHERE c.deleted IS NULL AND (@isMultiMandator = 1 OR c.mandator_id = @mandatorId);
UPDATE tblRatingCategories SET sortOrder = 1 + (SELECT CASE WHEN o.moved = 1 THEN @sortIndex + o.rank
        WHEN o.rank < @sortIndex THEN o.rank ELSE o.rank + (SELECT count(*) FROM rcOrder WHERE moved = 1) END
    FROM rcOrder o WHERE o.id = tblRatingCategories.id)
WHERE id IN (SELECT id FROM rcOrder) AND EXISTS (SELECT 1 FROM rcOrder WHERE moved = 1);
SELECT CAST(o.id AS uniqueidentifier) AS id, (SELECT text FROM tblResources WHERE id = o.titleId AND language_id IN (@languageId, @fallbackLanguageId)
        ORDER BY language_id = @languageId DESC LIMIT 1) AS title
FROM rcOrder o WHERE o.moved = 1 ORDER BY o.rank;
