-- sp_GetItemTutors @item_id, @mandator_id: the tutors of the item who are users of the mandator (not deleted), in
-- their order.
SELECT t.user_id, u.descUserCn, u.firstname, u.lastname,
       (SELECT c.email FROM tblUsersContacts c WHERE c.user_id = t.user_id AND ifnull(c.email, '') <> '' ORDER BY c.contactType_id LIMIT 1) AS email,
       t.sortOrder
FROM tblItemTutors t
JOIN v_Users u ON u.intUserCn = t.user_id AND u.mandator_id = @mandator_id
WHERE t.item_id = @item_id
ORDER BY t.sortOrder, u.lastname, u.firstname;
