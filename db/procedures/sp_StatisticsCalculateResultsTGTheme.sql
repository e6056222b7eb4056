-- sp_StatisticsCalculateResultsTGTheme @current_user_id, @theme_id, @pattern1, @pattern2, @division, @office,
-- @targetGroupIds typeIntList, @orgUnitIds typeGuidList, @cursorPos, @recordsPerPage, @sortOrder, @recordsInDatabase
-- (in/out), @childManagersOnly, @isAuthorizedForAllTgsContent: a page (from row @cursorPos, 1-based; all rows without
-- @recordsPerPage) of the users of the current user's mandator the theme is assigned to or who worked in it, with their
-- results in it (theme sessions, minutes, first and last session, trackable and completed SCOs, latest status and
-- score); filtered by name or login (patterns), division, office, target groups, organisation units (with
-- @childManagersOnly only the units themselves, else also those below) and, unless @isAuthorizedForAllTgsContent, to
-- the users of the target groups the current user manages; @sortOrder 0/1 name, 2/3 login, 4/5 last session
-- (ascending/descending).
DROP TABLE IF EXISTS temp.tgThemeResults;
CREATE TEMP TABLE tgThemeResults AS
SELECT u.intUserCn AS user_id
FROM v_Users u
WHERE u.mandator_id = (SELECT mandator_id FROM tableUsers WHERE intUserCn = @current_user_id)
  AND (EXISTS (SELECT 1 FROM vUserItemsAssigned a WHERE a.user_id = u.intUserCn AND a.item_id = @theme_id)
       OR EXISTS (SELECT 1 FROM tblThemeSessions s WHERE s.user_id = u.intUserCn AND s.theme_id = @theme_id))
  AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.descUserCn LIKE @pattern2)
  AND (ifnull(@division, '') = '' OR u.division = @division)
  AND (ifnull(@office, '') = '' OR u.office = @office)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn
          AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
              UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
  AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblTargetGroupManagers m ON m.targetGroup_id = ut.targetGroup_id
          WHERE ut.UserCn = u.intUserCn AND m.user_id = @current_user_id));

SELECT CAST(count(*) AS int) AS [@recordsInDatabase] FROM tgThemeResults;

SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, u.division, u.office,
    CAST(count(s.id) AS int) AS sessionCount,
    CAST(ifnull(sum(DATEDIFF(minute, s.startDate, ifnull(s.endDate, ifnull(s.lastCommit, s.startDate)))), 0) AS int) AS minutes,
    CAST(min(s.startDate) AS datetime) AS firstSession, CAST(max(s.startDate) AS datetime) AS lastSession,
    CAST(ifnull(p.scoCount, (SELECT count(*) FROM tblThemeStructures st WHERE st.theme_id = @theme_id AND st.isTempVersion = 0 AND st.trackable = 1)) AS int) AS scoCount,
    CAST(ifnull(p.completedScoCount, 0) AS int) AS completedScoCount,
    h.status, h.startDate AS statusDate, h.score
FROM tgThemeResults r
JOIN tableUsers u ON u.intUserCn = r.user_id
LEFT JOIN tblThemeSessions s ON s.user_id = u.intUserCn AND s.theme_id = @theme_id
LEFT JOIN vScormUserThemeProgress p ON p.theme_id = @theme_id AND p.user_id = u.intUserCn
LEFT JOIN tblStatusUserItemHistory h ON h.id = (SELECT x.id FROM tblStatusUserItemHistory x WHERE x.user_id = u.intUserCn AND x.item_id = @theme_id
                                                ORDER BY x.startDate DESC LIMIT 1)
GROUP BY u.intUserCn
ORDER BY CASE WHEN ifnull(@sortOrder, 0) = 0 THEN u.lastname || ' ' || ifnull(u.firstname, '') END ASC,
         CASE WHEN @sortOrder = 1 THEN u.lastname || ' ' || ifnull(u.firstname, '') END DESC,
         CASE WHEN @sortOrder = 2 THEN u.descUserCn END ASC, CASE WHEN @sortOrder = 3 THEN u.descUserCn END DESC,
         CASE WHEN @sortOrder = 4 THEN max(s.startDate) END ASC, CASE WHEN @sortOrder = 5 THEN max(s.startDate) END DESC,
         u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
