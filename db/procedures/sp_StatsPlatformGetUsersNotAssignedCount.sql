-- sp_StatsPlatformGetUsersNotAssignedCount @mandator_id, @time, @count OUTPUT: how many users the mandator had at @time who get no education offer (in no target group an education offer is assigned to)
SELECT count(*) AS [@count] FROM v_Users u
WHERE u.mandator_id = @mandator_id AND u.userType IS NULL AND (u.created IS NULL OR @time IS NULL OR u.created <= @time)
  AND NOT EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn);
