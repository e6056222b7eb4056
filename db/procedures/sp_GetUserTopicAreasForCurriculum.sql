-- sp_GetUserTopicAreasForCurriculum @userId (or @user_id), @languageId, @fallbackLanguageId, @mandatorId (or
-- @mandator_id), @pageIndex, @recordsPerPage, @recordsInDatabase (out): the curriculum's topic areas for the user: those
-- (not deleted; of the mandator, if given) holding curriculum education offers he has (vUserItems); one page (0-based;
-- all without @recordsPerPage) in their order: id, title, titleForLearners (in the language, else the fallback one),
-- info (the description), image_file_id.
DROP TABLE IF EXISTS temp.curriculumTopicAreasFound;
CREATE TEMP TABLE curriculumTopicAreasFound AS
SELECT id FROM dbo.fn_GetUserCurriculumTopicAreas(ifnull(@userId, @user_id), ifnull(@mandatorId, @mandator_id));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.curriculumTopicAreasFound;

SELECT ta.id, ifnull(t.text, ft.text) AS title, ifnull(tl.text, ftl.text) AS titleForLearners,
       ifnull(d.text, fd.text) AS info, ta.image_file_id, ta.sortOrder
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
LEFT JOIN tblResources tl ON tl.id = ta.localizedTitleForLearners_id AND tl.language_id = @languageId
LEFT JOIN tblResources ftl ON ftl.id = ta.localizedTitleForLearners_id AND ftl.language_id = @fallbackLanguageId
LEFT JOIN tblResources d ON d.id = ta.localizedDescription_id AND d.language_id = @languageId
LEFT JOIN tblResources fd ON fd.id = ta.localizedDescription_id AND fd.language_id = @fallbackLanguageId
WHERE ta.id IN (SELECT id FROM temp.curriculumTopicAreasFound)
ORDER BY ta.sortOrder
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);

DROP TABLE temp.curriculumTopicAreasFound;
