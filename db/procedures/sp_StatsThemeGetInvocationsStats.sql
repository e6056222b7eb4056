-- sp_StatsThemeGetInvocationsStats @mandator_id, @theme_id, @targetGroup_id, @timespanStart, @timespanEnd, @timespanAwareTargetGroups, @invocationsCount OUTPUT, @usersCount OUTPUT, @durationAvg OUTPUT: the sessions users of the mandator (of the target group when given; time-aware: members by the session's start) began in the timespan in the theme (in all the mandator's themes when none is given): how many, of how many users, their average length in seconds
SELECT count(*) AS [@invocationsCount], count(DISTINCT s.user_id) AS [@usersCount],
    CAST(avg(DATEDIFF(second, s.startDate, ifnull(s.endDate, s.lastCommit))) AS int) AS [@durationAvg]
FROM tblThemeSessions s JOIN v_Users u ON u.intUserCn = s.user_id JOIN vItemsCurrent i ON i.id = s.theme_id
WHERE u.mandator_id = @mandator_id AND i.mandator_id = @mandator_id AND (@theme_id IS NULL OR s.theme_id = @theme_id)
  AND (@timespanStart IS NULL OR s.startDate >= @timespanStart) AND (@timespanEnd IS NULL OR s.startDate <= @timespanEnd)
  AND dbo.fn_StatsUserInTargetGroup(u.intUserCn, @targetGroup_id, s.startDate, @timespanAwareTargetGroups) = 1;
