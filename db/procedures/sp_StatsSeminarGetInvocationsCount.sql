-- sp_StatsSeminarGetInvocationsCount @mandator_id, @module_id, @targetGroup_id, @timespanStart, @timespanEnd, @timespanAwareTargetGroups, @count OUTPUT: how many sessions users of the mandator (of the target group when given; time-aware: members by the session's start) began in the timespan in the themes of the module (seminar; of all the mandator's modules when none is given)
SELECT count(*) AS [@count] FROM tblThemeSessions s JOIN v_Users u ON u.intUserCn = s.user_id
WHERE u.mandator_id = @mandator_id AND (@timespanStart IS NULL OR s.startDate >= @timespanStart) AND (@timespanEnd IS NULL OR s.startDate <= @timespanEnd)
  AND s.theme_id IN (SELECT mi.item_id FROM tblModuleItems mi JOIN tblModules m ON m.id = mi.module_id AND m.isTempVersion = 0
      WHERE mi.isTempVersion = 0 AND m.mandator_id = @mandator_id AND (@module_id IS NULL OR mi.module_id = @module_id))
  AND dbo.fn_StatsUserInTargetGroup(u.intUserCn, @targetGroup_id, s.startDate, @timespanAwareTargetGroups) = 1;
