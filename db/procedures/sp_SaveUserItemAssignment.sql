-- sp_SaveUserItemAssignment @user_id, @item_id: assigns the item directly to the user (once); return status 1 if the
-- user or the item does not exist.
SELECT CASE WHEN EXISTS (SELECT 1 FROM v_Users WHERE intUserCn = @user_id)
             AND EXISTS (SELECT 1 FROM vItemsCurrent WHERE id = @item_id AND deleted IS NULL) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

INSERT INTO tblUserItemAssignments (user_id, item_id, assigned)
SELECT @user_id, @item_id, getdate()
WHERE @RETURN_VALUE = 0
  AND NOT EXISTS (SELECT 1 FROM tblUserItemAssignments WHERE user_id = @user_id AND item_id = @item_id);
