-- sp_GetUserSCORMResults @mandator_id: the SCORM results of the mandator's users in its themes: per user and theme his
-- theme sessions, trackable and completed SCOs, last commit, and his committed lesson status and score per SCO (second
-- result set)
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, t.id AS theme_id, t.title,
       CAST((SELECT count(*) FROM tblThemeSessions s WHERE s.theme_id = t.id AND s.user_id = u.intUserCn) AS int) AS sessionCount,
       CAST(p.scoCount AS int) AS scoCount, CAST(p.completedScoCount AS int) AS completedScoCount, CAST(p.lastCommit AS datetime) AS lastCommit
FROM vScormUserThemeProgress p
JOIN v_Users u ON u.intUserCn = p.user_id AND u.mandator_id = @mandator_id
JOIN vItemsCurrent t ON t.id = p.theme_id AND t.itemType_id = 1 AND t.mandator_id = @mandator_id
ORDER BY u.lastname, u.firstname, t.title;
SELECT d.UserId AS user_id, d.theme_id, d.RefID AS ref_id,
       CAST(max(CASE WHEN d.VariableName = 'cmi.core.lesson_status' THEN d.Data END) AS nvarchar(4096)) AS lesson_status,
       CAST(max(CASE WHEN d.VariableName = 'cmi.core.score.raw' THEN d.Data END) AS nvarchar(4096)) AS score,
       CAST(max(d.TimeStamp) AS datetime) AS TimeStamp
FROM tblSCORMData d
JOIN v_Users u ON u.intUserCn = d.UserId AND u.mandator_id = @mandator_id
JOIN vItemsCurrent t ON t.id = d.theme_id AND t.mandator_id = @mandator_id
WHERE d.RefID <> '' AND d.VariableName IN ('cmi.core.lesson_status', 'cmi.core.score.raw')
GROUP BY d.UserId, d.theme_id, d.RefID
ORDER BY d.UserId, d.theme_id, d.RefID;
