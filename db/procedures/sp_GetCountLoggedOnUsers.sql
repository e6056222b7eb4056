-- sp_GetCountLoggedOnUsers @mandator_id: the number of users (not deleted) of the mandator who are logged on now
-- (have a session that is not ended), one value.
SELECT CAST(count(DISTINCT s.user_id) AS int) AS loggedOnUsers
FROM tblUserSessions s
JOIN tableUsers u ON u.intUserCn = s.user_id
WHERE s.mandator_id = @mandator_id AND s.logoutDate IS NULL AND u.deleted = 0;
