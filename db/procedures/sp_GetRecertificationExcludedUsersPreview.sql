-- sp_GetRecertificationExcludedUsersPreview @item_id, @excludedTargetGroups typeIntList, @sortSpec, @pattern1, @pattern2,
-- @cursorPos, @recordsPerPage, @recordsInDatabase (in/out): a page (from row @cursorPos, 1-based; all rows without
-- @recordsPerPage) of the users that leaving the target groups out of the item's recertification would exclude: the
-- members of those target groups (only those the item is assigned to, when @item_id is given), names or login like the
-- patterns; targetGroups: the titles of their excluded target groups, first2targetGroups: the first two of them;
-- @sortSpec as BOUser.SortSpec (0/1 last name, 2/3 first name, 4/5 login; ascending/descending).
DROP TABLE IF EXISTS temp.recertExcludedUsers;
CREATE TEMP TABLE recertExcludedUsers AS
SELECT DISTINCT u.intUserCn AS user_id
FROM tblUsersTargetGroups ut
JOIN v_Users u ON u.intUserCn = ut.UserCn
WHERE ut.targetGroup_id IN (SELECT id FROM @excludedTargetGroups)
  AND (@item_id IS NULL OR EXISTS (SELECT 1 FROM vUserItemsAssigned a WHERE a.user_id = u.intUserCn AND a.item_id = @item_id))
  AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.descUserCn LIKE @pattern2);

SELECT CAST(count(*) AS int) AS [@recordsInDatabase] FROM recertExcludedUsers;

SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname,
       CAST((SELECT group_concat(title, ', ') FROM (SELECT tg.title FROM tblUsersTargetGroups x JOIN tblTargetGroups tg ON tg.id = x.targetGroup_id
             WHERE x.UserCn = u.intUserCn AND x.targetGroup_id IN (SELECT id FROM @excludedTargetGroups) ORDER BY tg.title)) AS nvarchar(4000)) AS targetGroups,
       CAST((SELECT group_concat(title, ', ') FROM (SELECT tg.title FROM tblUsersTargetGroups x JOIN tblTargetGroups tg ON tg.id = x.targetGroup_id
             WHERE x.UserCn = u.intUserCn AND x.targetGroup_id IN (SELECT id FROM @excludedTargetGroups) ORDER BY tg.title LIMIT 2)) AS nvarchar(4000)) AS first2targetGroups
FROM recertExcludedUsers r
JOIN tableUsers u ON u.intUserCn = r.user_id
ORDER BY CASE ifnull(@sortSpec, 0) WHEN 0 THEN u.lastname WHEN 2 THEN u.firstname WHEN 4 THEN u.descUserCn END ASC,
         CASE @sortSpec WHEN 1 THEN u.lastname WHEN 3 THEN u.firstname WHEN 5 THEN u.descUserCn END DESC,
         u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
