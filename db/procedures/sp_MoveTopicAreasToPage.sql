-- sp_MoveTopicAreasToPage @items (typeGuidList), @pageIndex, @forMandatorId, @isMultiMandator, @globalSearch_pattern_1/2,
-- @lastModifiedBySearch_pattern_1/2, @languageId, @fallbackLanguageId: moves the given topic areas to the top of a page
-- of the list sp_SelectTopicAreas gives with these filters: before the topic area (not one of those moved) at the
-- position @pageIndex (0-based) of that list, after the last one when the list is shorter (the caller passes no page
-- size: @pageIndex is the position of the page's first row), there moved by sp_ReorderTopicAreas (which reads @items as
-- it was passed). Answers the moved ones (id, title in the language, else the fallback one).
DROP TABLE IF EXISTS temp.topicAreaOrder;
CREATE TEMP TABLE topicAreaOrder AS
SELECT id, row_number() OVER (ORDER BY sortOrder, id) AS pos, CASE WHEN id IN (SELECT id FROM @items) THEN 1 ELSE 0 END AS moved
FROM tblTopicAreas
WHERE deleted IS NULL AND (@forMandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR mandator_id = @forMandatorId);

SELECT (SELECT o.pos
        FROM tblTopicAreas ta
        JOIN temp.topicAreaOrder o ON o.id = ta.id AND o.moved = 0
        LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
        LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
        LEFT JOIN tblResources d ON d.id = ta.localizedDescription_id AND d.language_id = @languageId
        LEFT JOIN tblResources fd ON fd.id = ta.localizedDescription_id AND fd.language_id = @fallbackLanguageId
        LEFT JOIN tableUsers u ON u.intUserCn = ifnull(ta.modifiedBy_user_id, ta.createdBy_user_id)
        WHERE (ifnull(@globalSearch_pattern_1, '') IN ('', '%')
               OR ifnull(t.text, ft.text) LIKE @globalSearch_pattern_1 OR ifnull(d.text, fd.text) LIKE @globalSearch_pattern_1
               OR ifnull(t.text, ft.text) LIKE ifnull(@globalSearch_pattern_2, @globalSearch_pattern_1))
          AND (ifnull(@lastModifiedBySearch_pattern_1, '') IN ('', '%')
               OR u.firstname LIKE @lastModifiedBySearch_pattern_1 OR u.lastname LIKE @lastModifiedBySearch_pattern_1
               OR u.lastname LIKE ifnull(@lastModifiedBySearch_pattern_2, @lastModifiedBySearch_pattern_1))
        ORDER BY o.pos LIMIT 1 OFFSET ifnull(@pageIndex, 0)) AS [@targetPos];
SELECT (SELECT COUNT(*) FROM temp.topicAreaOrder r WHERE r.moved = 0 AND (@targetPos IS NULL OR r.pos < @targetPos)) AS [@sortIndex];

EXEC sp_ReorderTopicAreas @sortIndex = @sortIndex, @forMandatorId = @forMandatorId, @isMultiMandator = @isMultiMandator, @languageId = @languageId, @fallbackLanguageId = @fallbackLanguageId
