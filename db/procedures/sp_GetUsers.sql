-- sp_GetUsers @current_user_id, @pattern1, @pattern2, @sortOrder, @targetGroupIds (typeIntList), @orgUnitIds (typeGuidList),
-- @cursorPos, @recordsPerPage, @tgm_user_id, @role_id, @onlyWithMail, @division, @mandator_id, @childManagersOnly:
-- one page (from record @cursorPos, @recordsPerPage records; all when NULL) of the users (not deleted, no technical users)
-- of the mandator (@mandator_id, else the mandator of @current_user_id) whose login, first or last name is like
-- @pattern1 (and @pattern2), with the role @role_id, an e-mail address (@onlyWithMail 1), a division like @division; in
-- one of @targetGroupIds and of @orgUnitIds (with @childManagersOnly only the units themselves, else also the units below)
-- when they have rows; with @tgm_user_id only users in target groups that user manages or owns. Sorted by @sortOrder
-- (BOUser.SortSpec: 0/1 last name, 2/3 first name, 4/5 login, 6/7 mandator, 8/9 e-mail, 16/17 division). Each row
-- carries recordsInDatabase, the number of all matching users.
DROP TABLE IF EXISTS temp.usersPage;

CREATE TEMP TABLE usersPage AS
SELECT u.intUserCn AS id
FROM tableUsers u
WHERE u.deleted = 0 AND u.userType IS NULL
  AND u.mandator_id = ifnull(@mandator_id, (SELECT mandator_id FROM tableUsers WHERE intUserCn = @current_user_id))
  AND (@pattern1 IS NULL OR u.descUserCn LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.lastname LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.descUserCn LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.lastname LIKE @pattern2)
  AND (@role_id IS NULL OR u.securityId = @role_id)
  AND (@division IS NULL OR u.division LIKE @division)
  AND (ifnull(@onlyWithMail, 0) = 0
       OR EXISTS (SELECT 1 FROM tblUsersContacts c WHERE c.user_id = u.intUserCn AND c.contactType_id = 1 AND ifnull(c.email, '') <> ''))
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds)
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN @targetGroupIds t ON t.id = utg.targetGroup_id WHERE utg.UserCn = u.intUserCn))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds)
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo
                  WHERE uo.user_id = u.intUserCn
                    AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
                        UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
  AND (@tgm_user_id IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
                  WHERE utg.UserCn = u.intUserCn
                    AND (tg.owner_id = @tgm_user_id
                         OR EXISTS (SELECT 1 FROM tblTargetGroupManagers tm WHERE tm.targetGroup_id = tg.id AND tm.user_id = @tgm_user_id))));

SELECT u.intUserCn AS user_id, u.descUserCn AS loginName, c.email, u.firstname AS firstName, u.lastname AS lastName,
    u.mandator_id, m.name AS mandator_name, u.securityId AS SecurityID, u.division,
    (SELECT count(*) FROM temp.usersPage) AS recordsInDatabase
FROM temp.usersPage p
JOIN tableUsers u ON u.intUserCn = p.id
JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END DESC,
    u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.usersPage;
