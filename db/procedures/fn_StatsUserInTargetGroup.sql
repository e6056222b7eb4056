-- fn_StatsUserInTargetGroup(@user_id, @targetGroup_id, @time, @timespanAwareTargetGroups): 1 when no target group is given or the user is in it (with @timespanAwareTargetGroups only if he was added to it by @time; removed assignments leave no trace), else 0
SELECT CASE WHEN @targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = @user_id AND ut.targetGroup_id = @targetGroup_id
    AND (ifnull(@timespanAwareTargetGroups, 0) = 0 OR @time IS NULL OR ut.added IS NULL OR ut.added <= @time)) THEN 1 ELSE 0 END
