-- sp_GetOnlineUsers2 @mandator_id, @pattern1, @pattern2, @cursorPos, @recordsPerPage, @sortOrder, @requestingUserId,
-- @requestingUserCanSeeAllOus, @recordsInDatabase OUTPUT, @loginFilter, @divisionFilter, @role_id: one page (from
-- record @cursorPos, @recordsPerPage records; all when NULL) of the users of the mandator (not deleted) logged on now
-- (a session that is not ended) whose login, first or last name is like @pattern1 (and @pattern2), whose login contains
-- @loginFilter, whose division contains @divisionFilter, with the role @role_id; unless @requestingUserCanSeeAllOus,
-- only users of the units (or below) @requestingUserId is manager or delegate of. Columns: user_id, descUserCn,
-- firstname, lastname, email, division, SecurityID, roleName, loginDate, lastActivity (of the latest open session).
-- Sorted by @sortOrder (BOUser.SortSpec: 0/1 last name, 2/3 first name, 4/5 login, 8/9 e-mail, 12/13 login date,
-- 16/17 division). @recordsInDatabase: the number of all matching users.
DROP TABLE IF EXISTS temp.onlineUsers;

CREATE TEMP TABLE onlineUsers AS
SELECT u.intUserCn AS id,
    (SELECT x.id FROM tblUserSessions x WHERE x.user_id = u.intUserCn AND x.logoutDate IS NULL ORDER BY x.loginDate DESC LIMIT 1) AS session_id
FROM tableUsers u
WHERE u.mandator_id = @mandator_id AND u.deleted = 0
  AND EXISTS (SELECT 1 FROM tblUserSessions s WHERE s.user_id = u.intUserCn AND s.logoutDate IS NULL)
  AND (@pattern1 IS NULL OR u.descUserCn LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.lastname LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.descUserCn LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.lastname LIKE @pattern2)
  AND (@loginFilter IS NULL OR u.descUserCn LIKE '%' || @loginFilter || '%')
  AND (@divisionFilter IS NULL OR u.division LIKE '%' || @divisionFilter || '%')
  AND (@role_id IS NULL OR u.securityId = @role_id)
  AND (ifnull(@requestingUserCanSeeAllOus, 0) = 1
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo
                  WHERE uo.user_id = u.intUserCn
                    AND uo.organisationunit_id IN (WITH RECURSIVE managed(id) AS (SELECT organisationunit_id FROM tblUsersOrganisationUnits
                                                                                  WHERE user_id = @requestingUserId AND position IN (1, 2)
                        UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN managed m ON ou.parent_id = m.id) SELECT id FROM managed)));

SELECT count(*) AS [@recordsInDatabase] FROM temp.onlineUsers;

SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname, c.email, u.division, u.securityId AS SecurityID,
    r.name AS roleName, s.loginDate, s.lastActivity
FROM temp.onlineUsers o
JOIN tableUsers u ON u.intUserCn = o.id
JOIN tblUserSessions s ON s.id = o.session_id
LEFT JOIN tblRoles r ON r.id = u.securityId
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END DESC,
    CASE WHEN @sortOrder = 12 THEN s.loginDate END ASC, CASE WHEN @sortOrder = 13 THEN s.loginDate END DESC,
    u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.onlineUsers;
