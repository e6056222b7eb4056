-- sp_StatisticsGetCertificateStateForTheme @current_user_id, @theme_id, @pattern1, @pattern2, @usernameFilter, @sortOrder,
-- @cursorPos, @recordsInDatabase (in/out), @recordsPerPage, @tgm_user_id, @ignoreOrgUnits, @orgUnitIds typeGuidList,
-- @ignoreTargetGroups, @targetGroupIds typeIntList, @childManagersOnly, @multiItemSeparator: a page (from row
-- @cursorPos, 1-based; all rows without @recordsPerPage) of the users the theme is assigned to and their progress in
-- it, by name (@sortOrder 0 ascending, 1 descending): names and login matching the patterns and @usernameFilter; only
-- users of the target groups @tgm_user_id manages (when given), of @targetGroupIds (unless @ignoreTargetGroups) and of
-- @orgUnitIds (unless @ignoreOrgUnits; with @childManagersOnly only the units themselves, else also those below);
-- targetGroups and organisationUnits list the user's titles joined by @multiItemSeparator. @current_user_id: whose
-- mandator's users are listed.
DROP TABLE IF EXISTS temp.certStatePage;
CREATE TEMP TABLE certStatePage AS
SELECT u.intUserCn AS user_id
FROM v_Users u
WHERE u.mandator_id = (SELECT mandator_id FROM tableUsers WHERE intUserCn = @current_user_id)
  AND EXISTS (SELECT 1 FROM vUserItemsAssigned a WHERE a.user_id = u.intUserCn AND a.item_id = @theme_id)
  AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.descUserCn LIKE @pattern2)
  AND (@usernameFilter IS NULL OR u.descUserCn LIKE '%' || @usernameFilter || '%')
  AND (@tgm_user_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblTargetGroupManagers m ON m.targetGroup_id = ut.targetGroup_id
                                       WHERE ut.UserCn = u.intUserCn AND m.user_id = @tgm_user_id))
  AND (ifnull(@ignoreTargetGroups, 1) = 1 OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
  AND (ifnull(@ignoreOrgUnits, 1) = 1 OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn
          AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
              UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)));

SELECT CAST(count(*) AS int) AS [@recordsInDatabase] FROM certStatePage;

SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, u.division, u.office,
    CAST(ifnull(p.scoCount, (SELECT count(*) FROM tblThemeStructures s WHERE s.theme_id = @theme_id AND s.isTempVersion = 0 AND s.trackable = 1)) AS int) AS scoCount,
    CAST(ifnull(p.completedScoCount, 0) AS int) AS completedScoCount,
    CAST(CASE WHEN ifnull(p.scoCount, 0) > 0 THEN 100.0 * p.completedScoCount / p.scoCount ELSE 0 END AS float) AS completedPercent,
    CAST(p.lastCommit AS datetime) AS lastCommit, h.status, h.startDate AS statusDate, h.score,
    CAST((SELECT max(c.certificateDate) FROM tblUserItemCertificate c WHERE c.user_id = u.intUserCn AND c.item_id = @theme_id) AS datetime) AS certificateDate,
    CAST((SELECT group_concat(tg.title, @multiItemSeparator) FROM tblUsersTargetGroups ut JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
          WHERE ut.UserCn = u.intUserCn) AS nvarchar(4000)) AS targetGroups,
    CAST((SELECT group_concat(ou.title, @multiItemSeparator) FROM tblUsersOrganisationUnits uo JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id
          WHERE uo.user_id = u.intUserCn) AS nvarchar(4000)) AS organisationUnits
FROM certStatePage c
JOIN tableUsers u ON u.intUserCn = c.user_id
LEFT JOIN vScormUserThemeProgress p ON p.theme_id = @theme_id AND p.user_id = u.intUserCn
LEFT JOIN tblStatusUserItemHistory h ON h.id = (SELECT x.id FROM tblStatusUserItemHistory x WHERE x.user_id = u.intUserCn AND x.item_id = @theme_id
                                                ORDER BY x.startDate DESC LIMIT 1)
ORDER BY CASE WHEN ifnull(@sortOrder, 0) = 0 THEN u.lastname END ASC, CASE WHEN ifnull(@sortOrder, 0) = 0 THEN u.firstname END ASC,
         CASE WHEN @sortOrder = 1 THEN u.lastname END DESC, CASE WHEN @sortOrder = 1 THEN u.firstname END DESC, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
