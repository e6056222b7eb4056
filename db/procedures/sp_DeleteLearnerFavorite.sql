-- sp_DeleteLearnerFavorite @user_id, @item_id: the item is no longer a favorite of the user.
DELETE FROM tblLearnerFavorites WHERE user_id = @user_id AND item_id = @item_id;
