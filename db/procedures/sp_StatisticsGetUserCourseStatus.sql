-- sp_StatisticsGetUserCourseStatus @mandator_id, @user_id, @theme_id: a user's state in a theme of the mandator: his latest status (0 none), its date and score, his sessions in it (count, first and last start, total minutes)
SELECT i.id AS theme_id, i.title, @user_id AS user_id, ifnull(h.status, 0) AS status, h.startDate AS statusDate, h.score,
    CAST((SELECT count(*) FROM tblThemeSessions s WHERE s.user_id = @user_id AND s.theme_id = i.id) AS int) AS sessionsCount,
    (SELECT CAST(min(s.startDate) AS datetime) FROM tblThemeSessions s WHERE s.user_id = @user_id AND s.theme_id = i.id) AS firstSession,
    (SELECT CAST(max(s.startDate) AS datetime) FROM tblThemeSessions s WHERE s.user_id = @user_id AND s.theme_id = i.id) AS lastSession,
    CAST((SELECT ifnull(sum(DATEDIFF(minute, s.startDate, ifnull(s.endDate, s.lastCommit))), 0) FROM tblThemeSessions s
        WHERE s.user_id = @user_id AND s.theme_id = i.id) AS int) AS minutes
FROM vItemsCurrent i
LEFT JOIN vUserItemLastStatus h ON h.item_id = i.id AND h.user_id = @user_id
WHERE i.id = @theme_id AND i.mandator_id = @mandator_id;
