-- sp_DeleteUserItemRatings @user_id, @item_id, @deletingUserId: marks a user’s ratings of an item deleted
UPDATE tblUsersItemsRatings SET deleted = getdate(), deletedBy = @deletingUserId
WHERE user_id = @user_id AND item_id = @item_id AND deleted IS NULL;
