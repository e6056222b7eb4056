-- sp_StatisticsCalculateThemeUsagePerUser @mandator_id: recalculates the usage of the mandator's themes per user (after
-- the structure of SCORM packages changed): the mandator's figures are replaced by one row per theme and user with
-- theme sessions or SCORM data: sessions, minutes spent, first and last session, trackable SCOs and those completed
DELETE FROM tblStatsThemeUsagePerUser WHERE mandator_id = @mandator_id;
INSERT INTO tblStatsThemeUsagePerUser (mandator_id, theme_id, user_id, sessionCount, minutes, firstSession, lastSession, scoCount, completedScoCount, calculated)
SELECT @mandator_id, x.theme_id, x.user_id,
    (SELECT count(*) FROM tblThemeSessions s WHERE s.theme_id = x.theme_id AND s.user_id = x.user_id),
    CAST(ifnull((SELECT sum(DATEDIFF(minute, s.startDate, ifnull(s.endDate, ifnull(s.lastCommit, s.startDate))))
                 FROM tblThemeSessions s WHERE s.theme_id = x.theme_id AND s.user_id = x.user_id), 0) AS int),
    (SELECT min(s.startDate) FROM tblThemeSessions s WHERE s.theme_id = x.theme_id AND s.user_id = x.user_id),
    (SELECT max(s.startDate) FROM tblThemeSessions s WHERE s.theme_id = x.theme_id AND s.user_id = x.user_id),
    ifnull(p.scoCount, (SELECT count(*) FROM tblThemeStructures st WHERE st.theme_id = x.theme_id AND st.isTempVersion = 0 AND st.trackable = 1)),
    ifnull(p.completedScoCount, 0), getdate()
FROM (SELECT theme_id, user_id FROM tblThemeSessions UNION SELECT theme_id, UserId FROM tblSCORMData) x
JOIN vItemsCurrent t ON t.id = x.theme_id AND t.itemType_id = 1 AND t.mandator_id = @mandator_id
JOIN tableUsers u ON u.intUserCn = x.user_id
LEFT JOIN vScormUserThemeProgress p ON p.theme_id = x.theme_id AND p.user_id = x.user_id;
