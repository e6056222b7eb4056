-- sp_GetUserDetailsByFilter @pattern1, @pattern2, @patternfilter, @vchTargetGroups, @cursorPos, @recordsPerPage,
-- @sortOrder, @intUserRole, @recordsInDatabase OUTPUT, @mandator_id, @tgm_user_id, @filterByBlockedState, @division:
-- one page (from record @cursorPos, @recordsPerPage records; all when NULL) of the users (not deleted, no technical
-- users) of the mandator (all mandators when NULL) whose login, first or last name is like @pattern1 (and @pattern2;
-- '' or NULL: any), whose last name starts with @patternfilter (the initial chosen; '' or NULL: any), in one of the target
-- groups @vchTargetGroups (ids separated by commas; NULL: any), with the role @intUserRole, the blocked state
-- @filterByBlockedState (1 blocked, 0 not), a division like @division; with @tgm_user_id only users in target groups
-- that user manages or owns. Sorted by @sortOrder (BOUser.SortSpec: 0/1 last name, 2/3 first name, 4/5 login,
-- 6/7 mandator, 8/9 e-mail, 16/17 division, 18/19 office). @recordsInDatabase: the number of all matching users.
DROP TABLE IF EXISTS temp.userDetails;

CREATE TEMP TABLE userDetails AS
SELECT u.intUserCn AS id
FROM tableUsers u
WHERE u.deleted = 0 AND u.userType IS NULL
  AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
  AND (ifnull(@pattern1, '') = '' OR u.descUserCn LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.lastname LIKE @pattern1)
  AND (ifnull(@pattern2, '') = '' OR u.descUserCn LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.lastname LIKE @pattern2)
  AND (ifnull(@patternfilter, '') = '' OR u.lastname LIKE @patternfilter || '%')
  AND (@vchTargetGroups IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg WHERE utg.UserCn = u.intUserCn
                  AND ',' || replace(@vchTargetGroups, ' ', '') || ',' LIKE '%,' || utg.targetGroup_id || ',%'))
  AND (@intUserRole IS NULL OR u.securityId = @intUserRole)
  AND (@filterByBlockedState IS NULL OR (u.blocked <> 0) = (@filterByBlockedState = 1))
  AND (@division IS NULL OR u.division LIKE @division)
  AND (@tgm_user_id IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
                  WHERE utg.UserCn = u.intUserCn
                    AND (tg.owner_id = @tgm_user_id
                         OR EXISTS (SELECT 1 FROM tblTargetGroupManagers tm WHERE tm.targetGroup_id = tg.id AND tm.user_id = @tgm_user_id))));

SELECT count(*) AS [@recordsInDatabase] FROM temp.userDetails;

SELECT u.intUserCn AS user_id, u.intUserCn, u.descUserCn, u.firstname AS vorname, u.lastname AS nachname, u.title,
    c.email, u.mandator_id, m.name AS mandatorName, u.securityId AS SecurityID, r.name AS roleName, u.blocked,
    u.division, u.office, u.accountExpiresOn
FROM temp.userDetails f
JOIN tableUsers u ON u.intUserCn = f.id
JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN tblRoles r ON r.id = u.securityId
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END DESC,
    u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.userDetails;
