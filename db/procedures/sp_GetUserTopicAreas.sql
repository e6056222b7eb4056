-- sp_GetUserTopicAreas @userId (or @user_id), @languageId, @fallbackLanguageId, @trainingsMultiMandator (or
-- @multiMandator), @topicArea_id, @pageIndex, @recordsPerPage, @recordsInDatabase (out): the education catalog's topic
-- areas for the user: those (not deleted; only @topicArea_id, if given) holding items the catalog offers him
-- (vUserCatalogItems) from his mandator, and training items of any mandator when trainings are multi-mandator; one page
-- (0-based; all without @recordsPerPage) in their order: id, title, titleForLearners (in the language, else the
-- fallback one), info (the description), image_file_id.
DROP TABLE IF EXISTS temp.userTopicAreasFound;
CREATE TEMP TABLE userTopicAreasFound AS
SELECT DISTINCT tai.topicArea_id AS id
FROM vUserCatalogItems c
JOIN tblTopicAreaItems tai ON tai.item_id = c.item_id
JOIN tblTopicAreas ta ON ta.id = tai.topicArea_id AND ta.deleted IS NULL
WHERE c.user_id = ifnull(@userId, @user_id)
  AND (c.item_mandator_id = c.user_mandator_id
       OR (ifnull(@trainingsMultiMandator, @multiMandator) = 1 AND c.itemType_id IN (2, 8)))
  AND (@topicArea_id IS NULL OR ta.id = @topicArea_id);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.userTopicAreasFound;

SELECT ta.id, ifnull(t.text, ft.text) AS title, ifnull(tl.text, ftl.text) AS titleForLearners,
       ifnull(d.text, fd.text) AS info, ta.image_file_id, ta.sortOrder
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
LEFT JOIN tblResources tl ON tl.id = ta.localizedTitleForLearners_id AND tl.language_id = @languageId
LEFT JOIN tblResources ftl ON ftl.id = ta.localizedTitleForLearners_id AND ftl.language_id = @fallbackLanguageId
LEFT JOIN tblResources d ON d.id = ta.localizedDescription_id AND d.language_id = @languageId
LEFT JOIN tblResources fd ON fd.id = ta.localizedDescription_id AND fd.language_id = @fallbackLanguageId
WHERE ta.id IN (SELECT id FROM temp.userTopicAreasFound)
ORDER BY ta.sortOrder
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);

DROP TABLE temp.userTopicAreasFound;
