-- sp_GetUsersForItem @item_id, @mandator_id, @pattern, @sortOrder: the tutors of the item (tblItemTutors) who are users
-- (not deleted) of the mandator, whose login, first or last name is like @pattern (any when NULL): user_id, Title,
-- FirstName, LastName, Email (business), IsOnline (1 with an open session), sortOrder. Sorted by @sortOrder
-- (BOUser.SortSpec: 0/1 last name, 2/3 first name, 4/5 login, 8/9 e-mail; NULL: the tutors' order).
SELECT u.intUserCn AS user_id, u.descUserCn, u.title AS Title, u.firstname AS FirstName, u.lastname AS LastName,
    c.email AS Email,
    CAST(EXISTS (SELECT 1 FROM tblUserSessions s WHERE s.user_id = u.intUserCn AND s.logoutDate IS NULL) AS bit) AS IsOnline,
    t.sortOrder
FROM tblItemTutors t
JOIN tableUsers u ON u.intUserCn = t.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE t.item_id = @item_id AND u.mandator_id = @mandator_id AND u.deleted = 0
  AND (@pattern IS NULL OR u.descUserCn LIKE @pattern OR u.firstname LIKE @pattern OR u.lastname LIKE @pattern)
ORDER BY
    CASE WHEN @sortOrder = 0 THEN u.lastname END ASC, CASE WHEN @sortOrder = 1 THEN u.lastname END DESC,
    CASE WHEN @sortOrder = 2 THEN u.firstname END ASC, CASE WHEN @sortOrder = 3 THEN u.firstname END DESC,
    CASE WHEN @sortOrder = 4 THEN u.descUserCn END ASC, CASE WHEN @sortOrder = 5 THEN u.descUserCn END DESC,
    CASE WHEN @sortOrder = 8 THEN c.email END ASC, CASE WHEN @sortOrder = 9 THEN c.email END DESC,
    t.sortOrder, u.lastname, u.firstname;
