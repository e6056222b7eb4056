-- sp_GetAllUsersIdsAvailableForItem @itemId: the ids of the users (not deleted) who have the item: assigned to them, in
-- a module or education offer assigned to them, or in an education offer of one of their target groups.
SELECT DISTINCT ui.user_id
FROM vUserItems ui
JOIN v_Users u ON u.intUserCn = ui.user_id
WHERE ui.item_id = @itemId
ORDER BY ui.user_id;
