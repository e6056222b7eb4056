-- sp_GetUsersByFilter @pattern1, @pattern2, @recordsInDatabase OUTPUT, @login, @organisationunit_ids typeGuidList, @targetGroup_ids typeIntList, @position_id, @accountExpiresAfter, @cursorPos, @recordsPerPage, @sortOrder, @intUserRole, @mandator_id, @tgm_user_id, @filterByBlockedState, @division, @office, @childManagersOnly, @checkIfRequestingUserIsManager, @requestingUserCanSeeAllOus, @requestingUserId, @multiItemSeparator, @ouFilter:
-- one page (from record @cursorPos, @recordsPerPage records; all when NULL) of the users (not deleted, no technical
-- users) of the mandator whose login, first or last name is like @pattern1 (and @pattern2), with the login @login, the
-- role @intUserRole, the blocked state @filterByBlockedState (1 blocked, 0 not), division and office like @division,
-- @office, an account expiring after @accountExpiresAfter; in one of @targetGroup_ids and of @organisationunit_ids
-- (with the position @position_id; with @childManagersOnly only the units themselves, else also the units below them) when
-- they have rows; in a unit whose title or code key contains @ouFilter; with @checkIfRequestingUserIsManager (unless
-- @requestingUserCanSeeAllOus) only users of units (or below) @requestingUserId is manager or delegate of; with @tgm_user_id only users in target groups that user
-- manages or owns. Sorted by @sortOrder (BOUser.SortSpec: 0/1 last name, 2/3 first name, 4/5 login, 6/7 mandator,
-- 8/9 e-mail, 16/17 division, 18/19 office; ascending/descending). @recordsInDatabase: the number of all matching users.
-- organisationUnits: the titles of each user's units, separated by @multiItemSeparator.
DROP TABLE IF EXISTS temp.usersByFilter;

CREATE TEMP TABLE usersByFilter AS
SELECT u.intUserCn AS id
FROM tableUsers u
WHERE u.deleted = 0 AND u.userType IS NULL
  AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
  AND (@pattern1 IS NULL OR u.descUserCn LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.lastname LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.descUserCn LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.lastname LIKE @pattern2)
  AND (@login IS NULL OR u.descUserCn = @login)
  AND (@intUserRole IS NULL OR u.securityId = @intUserRole)
  AND (@filterByBlockedState IS NULL OR (u.blocked <> 0) = (@filterByBlockedState = 1))
  AND (@division IS NULL OR u.division LIKE @division)
  AND (@office IS NULL OR u.office LIKE @office)
  AND (@accountExpiresAfter IS NULL OR u.accountExpiresOn > @accountExpiresAfter)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroup_ids)
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN @targetGroup_ids t ON t.id = utg.targetGroup_id WHERE utg.UserCn = u.intUserCn))
  AND (NOT EXISTS (SELECT 1 FROM @organisationunit_ids)
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo
                  WHERE uo.user_id = u.intUserCn AND (@position_id IS NULL OR uo.position = @position_id)
                    AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @organisationunit_ids
                        UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
  AND (ifnull(@ouFilter, '') = ''
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id
                  WHERE uo.user_id = u.intUserCn AND (ou.title LIKE '%' || @ouFilter || '%' OR ou.codekey LIKE '%' || @ouFilter || '%')))
  AND (ifnull(@checkIfRequestingUserIsManager, 0) = 0 OR ifnull(@requestingUserCanSeeAllOus, 0) = 1
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo
                  WHERE uo.user_id = u.intUserCn
                    AND uo.organisationunit_id IN (WITH RECURSIVE managed(id) AS (SELECT organisationunit_id FROM tblUsersOrganisationUnits
                                                                                  WHERE user_id = @requestingUserId AND position IN (1, 2)
                        UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN managed m ON ou.parent_id = m.id) SELECT id FROM managed)))
  AND (@tgm_user_id IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
                  WHERE utg.UserCn = u.intUserCn
                    AND (tg.owner_id = @tgm_user_id
                         OR EXISTS (SELECT 1 FROM tblTargetGroupManagers tm WHERE tm.targetGroup_id = tg.id AND tm.user_id = @tgm_user_id))));

SELECT count(*) AS [@recordsInDatabase] FROM temp.usersByFilter;

SELECT u.intUserCn AS user_id, u.intUserCn, u.descUserCn, u.firstname AS vorname, u.lastname AS nachname, u.title,
    c.email, u.mandator_id, m.name AS mandatorName, u.securityId AS SecurityID, r.name AS roleName, u.blocked,
    u.division, u.office, u.accountExpiresOn, u.employeeId, u.registernumber,
    (SELECT group_concat(ou.title, @multiItemSeparator) FROM tblUsersOrganisationUnits uo JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id
     WHERE uo.user_id = u.intUserCn) AS organisationUnits
FROM temp.usersByFilter f
JOIN tableUsers u ON u.intUserCn = f.id
JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN tblRoles r ON r.id = u.securityId
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END DESC,
    u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.usersByFilter;
