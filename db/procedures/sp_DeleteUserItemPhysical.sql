-- sp_DeleteUserItemPhysical @user_id, @item_id: takes the user off as tutor of the item (of all items when @item_id is
-- NULL): the rows of tblItemTutors are deleted. Return status 0; 1 when the user was no tutor of it.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblItemTutors WHERE user_id = @user_id AND (@item_id IS NULL OR item_id = @item_id))
    THEN 0 ELSE 1 END AS [@RETURN_VALUE];

DELETE FROM tblItemTutors WHERE user_id = @user_id AND (@item_id IS NULL OR item_id = @item_id);
