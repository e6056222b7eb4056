-- sp_StatsPlatformGetUsersCount @mandator_id, @targetGroup_id, @time, @timespanAwareTargetGroups, @doReturnUsersNeverLoggedOn, @count OUTPUT: how many users the mandator had at @time (in the target group, when one is given; only those who acted in the platform by then unless @doReturnUsersNeverLoggedOn); with @timespanAwareTargetGroups a user counts in the target group only if he was added to it by @time (tblUsersTargetGroups.added; removed assignments leave no trace, so former members are not counted)
SELECT (SELECT count(*) FROM v_Users u
    WHERE u.mandator_id = @mandator_id AND u.userType IS NULL AND (u.created IS NULL OR @time IS NULL OR u.created <= @time)
      AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn AND ut.targetGroup_id = @targetGroup_id
          AND (ifnull(@timespanAwareTargetGroups, 0) = 0 OR @time IS NULL OR ut.added IS NULL OR ut.added <= @time)))
      AND (ifnull(@doReturnUsersNeverLoggedOn, 1) = 1 OR EXISTS (SELECT 1 FROM tblActionLog a WHERE a.user_id = u.intUserCn AND (@time IS NULL OR a.created <= @time)))) AS [@count];
