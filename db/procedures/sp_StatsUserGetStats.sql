-- sp_StatsUserGetStats @mandator_id, @user_id, @created OUTPUT, @firstLogin OUTPUT, @lastLogin OUTPUT, @lastSessionDurationSec OUTPUT, @overallSessionDurationSec OUTPUT, @sessionCount OUTPUT: a user of the mandator in the platform: when he was created, his first and last login, the length in seconds of his last login session and of all of them (to the logout, else the last activity), how many sessions he had; NULLs and 0 sessions for a user of another mandator
SELECT u.created AS [@created], min(s.loginDate) AS [@firstLogin], max(s.loginDate) AS [@lastLogin],
    CAST((SELECT DATEDIFF(second, l.loginDate, ifnull(l.logoutDate, l.lastActivity)) FROM tblUserSessions l
        WHERE l.user_id = u.intUserCn ORDER BY l.loginDate DESC LIMIT 1) AS int) AS [@lastSessionDurationSec],
    CAST(sum(DATEDIFF(second, s.loginDate, ifnull(s.logoutDate, s.lastActivity))) AS int) AS [@overallSessionDurationSec],
    count(s.id) AS [@sessionCount]
FROM (SELECT @user_id AS id) x
LEFT JOIN tableUsers u ON u.intUserCn = x.id AND u.mandator_id = @mandator_id
LEFT JOIN tblUserSessions s ON s.user_id = u.intUserCn;
