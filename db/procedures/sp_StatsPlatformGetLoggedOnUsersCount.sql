-- sp_StatsPlatformGetLoggedOnUsersCount @mandator_id, @time, @count OUTPUT: how many users of the mandator were logged on at @time (a login session begun by then and not ended before; now when no time is given)
SELECT count(DISTINCT s.user_id) AS [@count] FROM tblUserSessions s JOIN v_Users u ON u.intUserCn = s.user_id
WHERE u.mandator_id = @mandator_id AND s.loginDate <= ifnull(@time, getdate()) AND (s.logoutDate IS NULL OR s.logoutDate >= ifnull(@time, getdate()));
