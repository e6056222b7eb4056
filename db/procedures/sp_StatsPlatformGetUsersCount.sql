-- sp_StatsPlatformGetUsersCount @mandator_id, @targetGroup_id, @time, @timespanAwareTargetGroups, @doReturnUsersNeverLoggedOn, @count OUTPUT: how many users the mandator has (in the target group, when one is given)
SELECT (SELECT count(*) FROM tableUsers u
    WHERE u.mandator_id = @mandator_id
      AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn AND ut.targetGroup_id = @targetGroup_id))) AS [@count];
