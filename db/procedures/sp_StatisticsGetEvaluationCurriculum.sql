-- sp_StatisticsGetEvaluationCurriculum @mandator_id, @current_user_id, @eduOffer_id, @module_id, @orgUnitIds typeGuidList, @targetGroupIds typeIntList, @dateRangeStart, @dateRangeEnd, @tgm_user_id, @language_id, @PageIndex, @RecordsPerPage, @childManagersOnly, @createdReason_id, @doUpdateCachedValues: a page (0-based; all when @RecordsPerPage is NULL) of the courses of the education offer (of the module when given), per module and item in their order: how many of the mandator's users who get it (of the target groups and organisation units given, the units below too unless @childManagersOnly; of those @tgm_user_id manages when given, else those the current user may see) passed, failed, began or did not begin it (a status outside the date range counts as none), the item type named in the language (resource string AdminTool.AdminModuleDesigner.ModuleItemTypes.<type>, else the type's name), totalCount: how many courses; with @doUpdateCachedValues the users' module statuses computed from their items (2 all passed, 3 one failed, 1 begun) are stored in the status history with the reason @createdReason_id where they changed
DROP TABLE IF EXISTS temp.evalStatus;
CREATE TEMP TABLE evalStatus AS
SELECT s.user_id, s.module_id, s.item_id,
    CASE WHEN (@dateRangeStart IS NULL OR s.statusDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR s.statusDate <= @dateRangeEnd) THEN s.status END AS status
FROM vUserEduOfferItemStatus s JOIN v_Users u ON u.intUserCn = s.user_id AND u.mandator_id = @mandator_id
WHERE s.eduOffer_id = @eduOffer_id AND (@module_id IS NULL OR s.module_id = @module_id)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, ifnull(@tgm_user_id, @current_user_id)) = 1;
INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate, createdReason_id)
SELECT newid(), m.user_id, m.module_id, m.status, getdate(), @createdReason_id FROM (
    SELECT user_id, module_id, CASE WHEN sum(status = 2) = count(*) THEN 2 WHEN sum(status = 3) > 0 THEN 3 WHEN count(status) > 0 THEN 1 ELSE 0 END AS status
    FROM evalStatus GROUP BY user_id, module_id) m
WHERE ifnull(@doUpdateCachedValues, 0) = 1 AND m.status > 0
  AND m.status IS NOT (SELECT l.status FROM vUserItemLastStatus l WHERE l.user_id = m.user_id AND l.item_id = m.module_id);
SELECT mo.id AS module_id, mo.title AS moduleTitle, i.id AS item_id, i.title, i.itemType_id,
    ifnull((SELECT rs.resourceValue FROM tblResourceStrings rs WHERE rs.mandator_id = @mandator_id AND rs.language_id = @language_id
        AND rs.resourceKey = 'AdminTool.AdminModuleDesigner.ModuleItemTypes.' || i.itemType_id), (SELECT name FROM tblItemTypes WHERE id = i.itemType_id)) AS itemTypeName,
    CAST(count(e.user_id) AS int) AS usersCount, CAST(count(CASE WHEN e.status = 2 THEN 1 END) AS int) AS passedCount,
    CAST(count(CASE WHEN e.status = 3 THEN 1 END) AS int) AS failedCount, CAST(count(CASE WHEN e.status = 1 THEN 1 END) AS int) AS inProgressCount,
    CAST(count(CASE WHEN e.user_id IS NOT NULL AND e.status IS NULL THEN 1 END) AS int) AS notStartedCount,
    CAST((SELECT count(*) FROM tblEduOfferModules em JOIN tblModuleItems c ON c.module_id = em.module_id AND c.isTempVersion = 0
        WHERE em.eduOffer_id = @eduOffer_id AND em.isTempVersion = 0 AND (@module_id IS NULL OR em.module_id = @module_id)) AS int) AS totalCount
FROM tblEduOfferModules em
JOIN vItemsCurrent mo ON mo.id = em.module_id
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
JOIN vItemsCurrent i ON i.id = mi.item_id
LEFT JOIN evalStatus e ON e.module_id = mi.module_id AND e.item_id = mi.item_id
WHERE em.eduOffer_id = @eduOffer_id AND em.isTempVersion = 0 AND (@module_id IS NULL OR em.module_id = @module_id)
GROUP BY em.sortOrder, mo.id, mo.title, mi.sortOrder, i.id, i.title, i.itemType_id
ORDER BY em.sortOrder, mi.sortOrder
LIMIT ifnull(@RecordsPerPage, -1) OFFSET ifnull(@PageIndex, 0) * ifnull(@RecordsPerPage, 0);
