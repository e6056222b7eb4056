-- sp_GetUsersData @sortOrder, @cursorPos, @recordsPerPage, @filterString, @targetGroup_id, @mandator_id, @tgm_user_id,
-- @role_id, @onlyWithMail, @division: one page (from record @cursorPos, @recordsPerPage records; all when NULL) of the
-- users (not deleted, no technical users) of the mandator with their contact data (for the virtual class rooms' user
-- lists): login, first or last name like @filterString, in the target group @targetGroup_id, with the role @role_id,
-- a business e-mail (@onlyWithMail 1), a division like @division; with @tgm_user_id only users in target groups that
-- user manages or owns. Sorted by @sortOrder (BOUser.SortSpec: 0/1 last name, 2/3 first name, 4/5 login, 8/9 e-mail,
-- 16/17 division). Each row carries recordsInDatabase, the number of all matching users.
DROP TABLE IF EXISTS temp.usersData;

CREATE TEMP TABLE usersData AS
SELECT u.intUserCn AS id
FROM tableUsers u
WHERE u.deleted = 0 AND u.userType IS NULL AND u.mandator_id = @mandator_id
  AND (@filterString IS NULL OR u.descUserCn LIKE @filterString OR u.firstname LIKE @filterString OR u.lastname LIKE @filterString)
  AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg WHERE utg.UserCn = u.intUserCn AND utg.targetGroup_id = @targetGroup_id))
  AND (@role_id IS NULL OR u.securityId = @role_id)
  AND (@division IS NULL OR u.division LIKE @division)
  AND (ifnull(@onlyWithMail, 0) = 0
       OR EXISTS (SELECT 1 FROM tblUsersContacts c WHERE c.user_id = u.intUserCn AND c.contactType_id = 1 AND ifnull(c.email, '') <> ''))
  AND (@tgm_user_id IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
                  WHERE utg.UserCn = u.intUserCn
                    AND (tg.owner_id = @tgm_user_id
                         OR EXISTS (SELECT 1 FROM tblTargetGroupManagers tm WHERE tm.targetGroup_id = tg.id AND tm.user_id = @tgm_user_id))));

SELECT u.intUserCn AS user_id, u.descUserCn AS loginName, c.email, u.title, u.firstname AS firstName, u.lastname AS lastName,
    c.phone, c.mobile, u.companyAD, c.street AS streetname, c.number AS streetnumber, c.zipCode AS zipcode, c.town, c.country,
    u.language_id AS Language_ID, u.mandator_id, m.name AS mandator_name, u.securityId AS SecurityID, u.division,
    (SELECT count(*) FROM temp.usersData) AS recordsInDatabase
FROM temp.usersData d
JOIN tableUsers u ON u.intUserCn = d.id
JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN dbo.fn_UserSortValue(@sortOrder, u.intUserCn) END DESC,
    u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.usersData;
