-- sp_StatisticsGetUsersWithModuleStatus @current_user_id, @mandator_id, @orgUnitIds typeGuidList, @targetGroupIds typeIntList, @eduOffer_id, @module_id, @PageIndex, @RecordsPerPage, @childManagersOnly, @createdReason_id: a page (0-based; all when @RecordsPerPage is NULL) of the mandator's users who get the module (through the education offer when given; of the target groups and organisation units given, the units below too unless @childManagersOnly; those the current user may see) with their status in it computed from its items (2 all passed, 3 one failed, 1 begun, 0 none), the counts behind it, the module status (without
-- @module_id: of the education offer, from all its modules' items; sp_StatisticsGetUsersWithEduOfferStatus) stored with the reason @createdReason_id (storedStatus, storedStatusDate) and totalCount: how many users
DROP TABLE IF EXISTS temp.moduleUsers;
CREATE TEMP TABLE moduleUsers AS
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, CAST(count(DISTINCT s.item_id) AS int) AS itemsCount,
    CAST(count(DISTINCT CASE WHEN s.status = 2 THEN s.item_id END) AS int) AS passedCount, CAST(count(DISTINCT CASE WHEN s.status = 3 THEN s.item_id END) AS int) AS failedCount,
    CAST(count(DISTINCT CASE WHEN s.status IS NOT NULL THEN s.item_id END) AS int) AS startedCount, CAST(max(s.statusDate) AS datetime) AS lastStatusDate
FROM vUserEduOfferItemStatus s JOIN v_Users u ON u.intUserCn = s.user_id AND u.mandator_id = @mandator_id
WHERE (@module_id IS NULL OR s.module_id = @module_id) AND (@eduOffer_id IS NULL OR s.eduOffer_id = @eduOffer_id)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1
GROUP BY u.intUserCn, u.descUserCn, u.firstname, u.lastname;
SELECT m.user_id, m.login, m.firstname, m.lastname, m.itemsCount, m.passedCount, m.failedCount, m.startedCount, CAST(m.lastStatusDate AS datetime) AS lastStatusDate,
    CASE WHEN passedCount = itemsCount THEN 2 WHEN failedCount > 0 THEN 3 WHEN startedCount > 0 THEN 1 ELSE 0 END AS status,
    (SELECT h.status FROM tblStatusUserItemHistory h WHERE h.user_id = m.user_id AND h.item_id = ifnull(@module_id, @eduOffer_id) AND h.createdReason_id = @createdReason_id ORDER BY h.startDate DESC LIMIT 1) AS storedStatus,
    (SELECT CAST(max(h.startDate) AS datetime) FROM tblStatusUserItemHistory h WHERE h.user_id = m.user_id AND h.item_id = ifnull(@module_id, @eduOffer_id) AND h.createdReason_id = @createdReason_id) AS storedStatusDate,
    CAST((SELECT count(*) FROM moduleUsers) AS int) AS totalCount
FROM moduleUsers m ORDER BY m.lastname, m.firstname, m.user_id
LIMIT ifnull(@RecordsPerPage, -1) OFFSET ifnull(@PageIndex, 0) * ifnull(@RecordsPerPage, 0);
