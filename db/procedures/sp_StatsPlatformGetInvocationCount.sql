-- sp_StatsPlatformGetInvocationCount @mandator_id, @targetGroup_id, @timespanStart, @timespanEnd, @timespanAwareTargetGroups, @count OUTPUT: how many times users of the mandator (of the target group, when one is given; time-aware: members by the login) logged on in the timespan
SELECT count(*) AS [@count] FROM tblUserSessions s JOIN v_Users u ON u.intUserCn = s.user_id
WHERE u.mandator_id = @mandator_id AND (@timespanStart IS NULL OR s.loginDate >= @timespanStart) AND (@timespanEnd IS NULL OR s.loginDate <= @timespanEnd)
  AND dbo.fn_StatsUserInTargetGroup(u.intUserCn, @targetGroup_id, s.loginDate, @timespanAwareTargetGroups) = 1;
