-- sp_UserHasOpenSession @intUserCn: 1 when the user has a login session that is not ended (tblUserSessions without
-- logoutDate), else 0 (one value).
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM tblUserSessions WHERE user_id = @intUserCn AND logoutDate IS NULL) THEN 1 ELSE 0 END AS int) AS hasOpenSession;
