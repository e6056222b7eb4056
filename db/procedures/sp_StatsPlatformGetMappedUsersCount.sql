-- sp_StatsPlatformGetMappedUsersCount @mandator_id, @time, @count OUTPUT: how many of the users the mandator had at @time are in at least one target group
SELECT (SELECT count(*) FROM v_Users u
    WHERE u.mandator_id = @mandator_id AND u.userType IS NULL AND (u.created IS NULL OR @time IS NULL OR u.created <= @time)
      AND EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn)) AS [@count];
