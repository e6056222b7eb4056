-- sp_StatisticsGetEvaluationModuleSummary @current_user_id, @mandator_id, @module_id, @eduOffer_id, @orgUnitIds typeGuidList, @childManagersOnly, @targetGroupIds typeIntList, @dateRangeStart, @dateRangeEnd: the summary of a module of the education offer, per user of the mandator who gets it (of the target groups and organisation units given, the units below too unless @childManagersOnly; those the current user may see): user_id, login, names, how many of the module's courses he passed, failed, began, did not begin (a status outside the date range counts as none), his module status (2 all passed, 3 one failed, 1 begun, 0 none) and his last status date
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, CAST(count(*) AS int) AS coursesCount,
    CAST(count(CASE WHEN x.status = 2 THEN 1 END) AS int) AS passedCount, CAST(count(CASE WHEN x.status = 3 THEN 1 END) AS int) AS failedCount,
    CAST(count(CASE WHEN x.status = 1 THEN 1 END) AS int) AS inProgressCount, CAST(count(CASE WHEN x.status IS NULL THEN 1 END) AS int) AS notStartedCount,
    CASE WHEN count(CASE WHEN x.status = 2 THEN 1 END) = count(*) THEN 2 WHEN count(CASE WHEN x.status = 3 THEN 1 END) > 0 THEN 3 WHEN count(x.status) > 0 THEN 1 ELSE 0 END AS moduleStatus,
    CAST(max(x.statusDate) AS datetime) AS lastStatusDate
FROM (SELECT s.user_id, s.item_id, CASE WHEN (@dateRangeStart IS NULL OR s.statusDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR s.statusDate <= @dateRangeEnd) THEN s.status END AS status,
        CASE WHEN (@dateRangeStart IS NULL OR s.statusDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR s.statusDate <= @dateRangeEnd) THEN s.statusDate END AS statusDate
      FROM vUserEduOfferItemStatus s WHERE s.eduOffer_id = @eduOffer_id AND s.module_id = @module_id) x
JOIN v_Users u ON u.intUserCn = x.user_id AND u.mandator_id = @mandator_id
WHERE (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1
GROUP BY u.intUserCn, u.descUserCn, u.firstname, u.lastname
ORDER BY u.lastname, u.firstname;
