-- sp_StatsPlatformGetMappedUsersCount @mandator_id, @time, @count OUTPUT: how many of the mandator’s users are in at least one target group
SELECT (SELECT count(*) FROM tableUsers u
    WHERE u.mandator_id = @mandator_id AND EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn)) AS [@count];
