-- sp_StatisticsGetThemeStatsTG @mandator_id, @targetGroup_ids typeIntList: per theme (SCORM course) of the mandator and target group (those given, else all the mandator's): the sessions of the target group's users in it (how many, of how many users, their time in minutes) and how many of its users passed it (latest status 2); 2 when the mandator has no theme
SELECT CASE WHEN EXISTS (SELECT 1 FROM vItemsCurrent i WHERE i.mandator_id = @mandator_id AND i.itemType_id = 1 AND i.deleted IS NULL) THEN 0 ELSE 2 END AS [@RETURN_VALUE];
SELECT i.id AS theme_id, i.title, tg.id AS targetGroup_id, tg.title AS targetGroupTitle,
    CAST((SELECT count(*) FROM tblThemeSessions s JOIN tblUsersTargetGroups ut ON ut.UserCn = s.user_id AND ut.targetGroup_id = tg.id WHERE s.theme_id = i.id) AS int) AS sessionsCount,
    CAST((SELECT count(DISTINCT s.user_id) FROM tblThemeSessions s JOIN tblUsersTargetGroups ut ON ut.UserCn = s.user_id AND ut.targetGroup_id = tg.id WHERE s.theme_id = i.id) AS int) AS usersCount,
    CAST((SELECT ifnull(sum(DATEDIFF(minute, s.startDate, ifnull(s.endDate, s.lastCommit))), 0) FROM tblThemeSessions s
        JOIN tblUsersTargetGroups ut ON ut.UserCn = s.user_id AND ut.targetGroup_id = tg.id WHERE s.theme_id = i.id) AS int) AS minutes,
    CAST((SELECT count(*) FROM vUserItemLastStatus h JOIN tblUsersTargetGroups ut ON ut.UserCn = h.user_id AND ut.targetGroup_id = tg.id
        WHERE h.item_id = i.id AND h.status = 2) AS int) AS passedCount
FROM vItemsCurrent i
JOIN tblTargetGroups tg ON tg.mandator_id = @mandator_id AND (NOT EXISTS (SELECT 1 FROM @targetGroup_ids) OR tg.id IN (SELECT id FROM @targetGroup_ids))
WHERE i.mandator_id = @mandator_id AND i.itemType_id = 1 AND i.deleted IS NULL
ORDER BY i.title, tg.title;
