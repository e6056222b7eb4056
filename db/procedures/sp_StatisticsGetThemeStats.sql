-- sp_StatisticsGetThemeStats @mandator_id, @targetGroupIds typeIntList, @startDate, @endDate: per theme (SCORM course) of the mandator the sessions of its users (of the target groups given) that began in the period: how many, of how many users, their time in minutes, and how many users passed it (latest status 2); 2 when the mandator has no theme
SELECT CASE WHEN EXISTS (SELECT 1 FROM vItemsCurrent i WHERE i.mandator_id = @mandator_id AND i.itemType_id = 1 AND i.deleted IS NULL) THEN 0 ELSE 2 END AS [@RETURN_VALUE];
SELECT i.id AS theme_id, i.title,
    CAST(count(s.id) AS int) AS sessionsCount,
    CAST(count(DISTINCT s.user_id) AS int) AS usersCount,
    CAST(ifnull(sum(DATEDIFF(minute, s.startDate, ifnull(s.endDate, s.lastCommit))), 0) AS int) AS minutes,
    CAST((SELECT count(*) FROM tblStatusUserItemHistory h JOIN v_Users u ON u.intUserCn = h.user_id AND u.mandator_id = @mandator_id
        WHERE h.item_id = i.id AND h.status = 2
          AND NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory n WHERE n.user_id = h.user_id AND n.item_id = h.item_id AND n.startDate > h.startDate)
          AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))) AS int) AS passedCount
FROM vItemsCurrent i
LEFT JOIN (
    SELECT ts.* FROM tblThemeSessions ts JOIN v_Users u ON u.intUserCn = ts.user_id AND u.mandator_id = @mandator_id
    WHERE (@startDate IS NULL OR ts.startDate >= @startDate) AND (@endDate IS NULL OR ts.startDate <= @endDate)
      AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
) s ON s.theme_id = i.id
WHERE i.mandator_id = @mandator_id AND i.itemType_id = 1 AND i.deleted IS NULL
GROUP BY i.id, i.title
ORDER BY i.title;
