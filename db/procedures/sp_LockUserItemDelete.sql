-- sp_LockUserItemDelete @userId, @itemIds (typeGuidList), @succeeded (out): releases the user's locks on the items: 1
-- when he held all of them, else 0 (those he held are released either way).
SELECT CASE WHEN (SELECT COUNT(*) FROM tblUserItemLocks WHERE user_id = @userId AND item_id IN (SELECT id FROM @itemIds))
                 = (SELECT COUNT(DISTINCT id) FROM @itemIds) THEN 1 ELSE 0 END AS [@succeeded];
DELETE FROM tblUserItemLocks WHERE user_id = @userId AND item_id IN (SELECT id FROM @itemIds);
