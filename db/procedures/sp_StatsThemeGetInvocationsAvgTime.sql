-- sp_StatsThemeGetInvocationsAvgTime @mandator_id, @theme_id, @targetGroup_id, @timespanStart, @timespanEnd, @timespanAwareTargetGroups, @durationAvgSum OUTPUT: the time in seconds the users of the mandator (of the target group when given; time-aware: members by the session's start) spent on average in the theme (in all the mandator's themes when none is given) in the timespan: the sum of their sessions' lengths per user, averaged over the users
SELECT CAST(avg(userSeconds) AS int) AS [@durationAvgSum] FROM (
    SELECT sum(DATEDIFF(second, s.startDate, ifnull(s.endDate, s.lastCommit))) AS userSeconds
    FROM tblThemeSessions s JOIN v_Users u ON u.intUserCn = s.user_id JOIN vItemsCurrent i ON i.id = s.theme_id
    WHERE u.mandator_id = @mandator_id AND i.mandator_id = @mandator_id AND (@theme_id IS NULL OR s.theme_id = @theme_id)
      AND (@timespanStart IS NULL OR s.startDate >= @timespanStart) AND (@timespanEnd IS NULL OR s.startDate <= @timespanEnd)
      AND dbo.fn_StatsUserInTargetGroup(u.intUserCn, @targetGroup_id, s.startDate, @timespanAwareTargetGroups) = 1
    GROUP BY s.user_id);
