-- sp_GetTestsWithResultForUser @user_id: the test themes (themes with an exam SCO) in which the user has a result: a
-- committed lesson status or score of an exam SCO; theme_id, title, titleForLearners and when he committed it last
SELECT t.id AS theme_id, t.title, ifnull(t.titleForLearners, t.title) AS titleForLearners, CAST(max(d.TimeStamp) AS datetime) AS TimeStamp
FROM vItemsCurrent t
JOIN tblThemeStructures s ON s.theme_id = t.id AND s.isTempVersion = 0 AND s.isExam = 1
JOIN tblSCORMData d ON d.theme_id = t.id AND d.RefID = s.identifier AND d.UserId = @user_id
     AND d.VariableName IN ('cmi.core.lesson_status', 'cmi.core.score.raw') AND ifnull(d.Data, '') <> ''
     AND NOT (d.VariableName = 'cmi.core.lesson_status' AND lower(d.Data) = 'not attempted')
WHERE t.itemType_id = 1 AND t.deleted IS NULL
GROUP BY t.id, t.title, t.titleForLearners
ORDER BY max(d.TimeStamp) DESC;
