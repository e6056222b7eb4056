-- sp_StatisticsGetUsersTestAssignement @current_user_id, @pattern1, @pattern2, @test_id, @sortOrder, @targetGroupIds typeIntList, @orgUnitIds typeGuidList, @selectedUsers typeIntList, @cursorPos, @recordsPerPage, @tgm_user_id, @role_id, @onlyWithMail, @division, @mandator_id, @childManagersOnly: a page (from row @cursorPos, 1-based; all when @recordsPerPage is NULL) of the users (of the mandator when given) who get the test (through their target groups' education offers or directly) or are among the selected ones: user_id, login, names, business email, division, whether selected, whether the test is theirs, their latest status in it; filtered by name or login (patterns), role, division, business email present, target groups, organisation units (those below too unless @childManagersOnly), those @tgm_user_id manages when given (else those the current user may see); ordered by BOUser.SortSpec; recordsInDatabase: how many in all
DROP TABLE IF EXISTS temp.testUsers;
CREATE TEMP TABLE testUsers AS
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, c.email, u.division, u.office, u.mandator_id,
    CAST(u.intUserCn IN (SELECT id FROM @selectedUsers) AS bit) AS isSelected,
    CAST(u.intUserCn IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id = @test_id UNION SELECT user_id FROM tblUserItemAssignments WHERE item_id = @test_id) AS bit) AS isAssigned,
    ifnull(h.status, 0) AS status, h.startDate AS statusDate
FROM v_Users u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN vUserItemLastStatus h ON h.user_id = u.intUserCn AND h.item_id = @test_id
WHERE (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
  AND (u.intUserCn IN (SELECT id FROM @selectedUsers) OR u.intUserCn IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id = @test_id)
       OR u.intUserCn IN (SELECT user_id FROM tblUserItemAssignments WHERE item_id = @test_id))
  AND (@pattern1 IS NULL OR upper(u.descUserCn) LIKE @pattern1 OR upper(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) LIKE @pattern1)
  AND (@pattern2 IS NULL OR upper(u.descUserCn) LIKE @pattern2 OR upper(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) LIKE @pattern2)
  AND (@role_id IS NULL OR u.securityId = @role_id) AND (@division IS NULL OR u.division = @division)
  AND (ifnull(@onlyWithMail, 0) = 0 OR ifnull(c.email, '') <> '')
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, ifnull(@tgm_user_id, @current_user_id)) = 1;
SELECT t.user_id, t.login, t.firstname, t.lastname, t.email, t.division, t.office, CAST(t.mandator_id AS uniqueidentifier) AS mandator_id,
    CAST(t.isSelected AS bit) AS isSelected, CAST(t.isAssigned AS bit) AS isAssigned, t.status, CAST(t.statusDate AS datetime) AS statusDate,
    CAST((SELECT count(*) FROM testUsers) AS int) AS recordsInDatabase
FROM (SELECT *, CASE ifnull(@sortOrder, 0) / 2 WHEN 1 THEN firstname WHEN 2 THEN login WHEN 3 THEN mandator_id WHEN 4 THEN email WHEN 5 THEN status
        WHEN 6 THEN statusDate WHEN 8 THEN division WHEN 9 THEN office ELSE lastname END AS sortKey FROM testUsers) t
ORDER BY CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN sortKey END, CASE WHEN @sortOrder % 2 = 1 THEN sortKey END DESC, lastname, firstname, user_id
LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
