-- sp_ReorderTopicAreas @items (typeGuidList), @sortIndex, @forMandatorId, @isMultiMandator, @languageId,
-- @fallbackLanguageId: moves the given topic areas (in their order) to the position @sortIndex (0-based) among the other
-- topic areas (not deleted) of the mandator (of all mandators with @forMandatorId NULL or @isMultiMandator); the others
-- keep their order around them. Answers the moved ones (id, title in the language, else the fallback one).
DROP TABLE IF EXISTS temp.topicAreaOrder;
CREATE TEMP TABLE topicAreaOrder AS
SELECT id, row_number() OVER (ORDER BY sortOrder, id) AS pos, CASE WHEN id IN (SELECT id FROM @items) THEN 1 ELSE 0 END AS moved
FROM tblTopicAreas
WHERE deleted IS NULL AND (@forMandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR mandator_id = @forMandatorId);

UPDATE tblTopicAreas SET sortOrder = (
    SELECT CASE WHEN o.moved = 1 THEN @sortIndex + (SELECT COUNT(*) FROM temp.topicAreaOrder m WHERE m.moved = 1 AND m.pos < o.pos)
                ELSE (SELECT COUNT(*) FROM temp.topicAreaOrder r WHERE r.moved = 0 AND r.pos < o.pos)
                   + CASE WHEN (SELECT COUNT(*) FROM temp.topicAreaOrder r WHERE r.moved = 0 AND r.pos < o.pos) >= @sortIndex
                          THEN (SELECT COUNT(*) FROM temp.topicAreaOrder m WHERE m.moved = 1) ELSE 0 END END
    FROM temp.topicAreaOrder o WHERE o.id = tblTopicAreas.id)
WHERE id IN (SELECT id FROM temp.topicAreaOrder);

SELECT ta.id, ifnull(t.text, ft.text) AS title
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
WHERE ta.id IN (SELECT id FROM temp.topicAreaOrder WHERE moved = 1)
ORDER BY ta.sortOrder;

DROP TABLE temp.topicAreaOrder;
