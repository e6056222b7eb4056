-- sp_IsUserOnline @user_id: return status 1 when the user (not deleted) is logged on (has a session that is not ended),
-- else 0.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblUserSessions s JOIN tableUsers u ON u.intUserCn = s.user_id
                         WHERE s.user_id = @user_id AND s.logoutDate IS NULL AND u.deleted = 0) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
