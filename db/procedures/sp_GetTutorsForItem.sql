-- sp_GetTutorsForItem @mandator_id, @requestingUserId, @requestingUserCanSeeAllOus, @pattern1, @pattern2, @cursorPos,
-- @sortOrder, @item_id, @login, @division, @recordsPerPage: one page (@recordsPerPage rows from row @cursorPos, 0-based;
-- all without @recordsPerPage) of the tutors of fn_GetItemTutorsFiltered, in the order @sortOrder (SortSpec: 0/1 last
-- name, 2/3 first name, 4/5 login, ascending/descending; else the tutors' order), each row with the number of all
-- (recordsInDatabase).
DROP TABLE IF EXISTS temp.tutorsFound;
CREATE TEMP TABLE tutorsFound AS
SELECT user_id, sortOrder FROM dbo.fn_GetItemTutorsFiltered(@item_id, @mandator_id, @requestingUserId, @requestingUserCanSeeAllOus, @pattern1, @pattern2, @login, @division);

SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname, u.division, f.sortOrder,
       CAST((SELECT COUNT(*) FROM temp.tutorsFound) AS int) AS recordsInDatabase
FROM temp.tutorsFound f
JOIN tableUsers u ON u.intUserCn = f.user_id
ORDER BY CASE @sortOrder WHEN 0 THEN u.lastname WHEN 2 THEN u.firstname WHEN 4 THEN u.descUserCn END ASC,
         CASE @sortOrder WHEN 1 THEN u.lastname WHEN 3 THEN u.firstname WHEN 5 THEN u.descUserCn END DESC,
         f.sortOrder, u.lastname, u.firstname
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 0);

DROP TABLE temp.tutorsFound;
