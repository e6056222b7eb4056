-- sp_GetUsersRequestingItem @item_id: the users whose booking of the item is requested (user_id, Language_ID,
-- mandator_id, descUserCn).
SELECT b.user_id, u.language_id AS Language_ID, u.mandator_id, u.descUserCn
FROM tblUserItemBookings b
JOIN v_Users u ON u.intUserCn = b.user_id
WHERE b.item_id = @item_id AND b.bookingState = 'Requested';
