-- sp_StatisticsGetEvaluationEduOfferSummary @current_user_id, @mandator_id, @eduOffer_id, @orgUnitIds typeGuidList, @childManagersOnly, @targetGroupIds typeIntList, @dateRangeStart, @dateRangeEnd: the summary of the education offer over the mandator's users who get it (of the target groups and organisation units given, the units below too unless @childManagersOnly; those the current user may see): how many users and courses, of the users' courses how many are passed, failed, begun, not begun (a status outside the date range counts as none), and how many users passed all
DROP TABLE IF EXISTS temp.evalSummary;
CREATE TEMP TABLE evalSummary AS
SELECT s.user_id, s.item_id,
    CASE WHEN (@dateRangeStart IS NULL OR s.statusDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR s.statusDate <= @dateRangeEnd) THEN s.status END AS status
FROM vUserEduOfferItemStatus s JOIN v_Users u ON u.intUserCn = s.user_id AND u.mandator_id = @mandator_id
WHERE s.eduOffer_id = @eduOffer_id
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1;
SELECT CAST(count(DISTINCT user_id) AS int) AS usersCount, CAST(count(DISTINCT item_id) AS int) AS coursesCount,
    CAST(count(CASE WHEN status = 2 THEN 1 END) AS int) AS passedCount, CAST(count(CASE WHEN status = 3 THEN 1 END) AS int) AS failedCount,
    CAST(count(CASE WHEN status = 1 THEN 1 END) AS int) AS inProgressCount, CAST(count(CASE WHEN status IS NULL THEN 1 END) AS int) AS notStartedCount,
    CAST((SELECT count(*) FROM (SELECT user_id FROM evalSummary GROUP BY user_id HAVING sum(status = 2) = count(DISTINCT item_id))) AS int) AS usersPassedCount
FROM evalSummary;
