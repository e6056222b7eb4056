-- sp_DeleteUserItemAssignment @user_id, @item_id: takes the direct assignment of the item from the user; return status 1
-- if there was none.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblUserItemAssignments WHERE user_id = @user_id AND item_id = @item_id)
            THEN 0 ELSE 1 END AS [@RETURN_VALUE];

DELETE FROM tblUserItemAssignments WHERE user_id = @user_id AND item_id = @item_id;
