-- sp_SelectTopicAreas @mandatorId, @isMultiMandator, @languageId, @fallbackLanguageId, @pageIndex, @recordsPerPage,
-- @globalSearch_pattern_1/2, @lastModifiedBySearch_pattern_1/2, @totalRecords (out): one page (0-based) of the
-- mandator's topic areas (all mandators' with @mandatorId NULL or @isMultiMandator) that are not deleted and match the patterns (title or
-- description; name of the last changing user), in their order, with texts in the language (else the fallback one).
DROP TABLE IF EXISTS temp.topicAreasFound;
CREATE TEMP TABLE topicAreasFound AS
SELECT ta.id
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
LEFT JOIN tblResources d ON d.id = ta.localizedDescription_id AND d.language_id = @languageId
LEFT JOIN tblResources fd ON fd.id = ta.localizedDescription_id AND fd.language_id = @fallbackLanguageId
LEFT JOIN tableUsers u ON u.intUserCn = ifnull(ta.modifiedBy_user_id, ta.createdBy_user_id)
WHERE ta.deleted IS NULL
  AND (@mandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR ta.mandator_id = @mandatorId)
  AND (ifnull(@globalSearch_pattern_1, '') IN ('', '%')
       OR ifnull(t.text, ft.text) LIKE @globalSearch_pattern_1 OR ifnull(d.text, fd.text) LIKE @globalSearch_pattern_1
       OR ifnull(t.text, ft.text) LIKE ifnull(@globalSearch_pattern_2, @globalSearch_pattern_1))
  AND (ifnull(@lastModifiedBySearch_pattern_1, '') IN ('', '%')
       OR u.firstname LIKE @lastModifiedBySearch_pattern_1 OR u.lastname LIKE @lastModifiedBySearch_pattern_1
       OR u.lastname LIKE ifnull(@lastModifiedBySearch_pattern_2, @lastModifiedBySearch_pattern_1));

SELECT COUNT(*) AS [@totalRecords] FROM temp.topicAreasFound;

SELECT ta.id, ifnull(t.text, ft.text) AS title, ifnull(tl.text, ftl.text) AS titleForLearners,
       ifnull(d.text, fd.text) AS description,
       (SELECT COUNT(*) FROM tblResources r WHERE r.id = ta.localizedTitle_id AND ifnull(r.text, '') <> '') AS titleLanguageCount,
       trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS lastModifiedBy,
       ifnull(ta.modified, ta.created) AS lastModified, ta.deleted, NULL AS deletedBy, m.name AS mandatorName, ta.tag,
       ta.sortOrder, ta.mandator_id
FROM tblTopicAreas ta
JOIN tableMandators m ON m.id = ta.mandator_id
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
LEFT JOIN tblResources tl ON tl.id = ta.localizedTitleForLearners_id AND tl.language_id = @languageId
LEFT JOIN tblResources ftl ON ftl.id = ta.localizedTitleForLearners_id AND ftl.language_id = @fallbackLanguageId
LEFT JOIN tblResources d ON d.id = ta.localizedDescription_id AND d.language_id = @languageId
LEFT JOIN tblResources fd ON fd.id = ta.localizedDescription_id AND fd.language_id = @fallbackLanguageId
LEFT JOIN tableUsers u ON u.intUserCn = ifnull(ta.modifiedBy_user_id, ta.createdBy_user_id)
WHERE ta.id IN (SELECT id FROM temp.topicAreasFound)
ORDER BY ta.sortOrder
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);

DROP TABLE temp.topicAreasFound;
