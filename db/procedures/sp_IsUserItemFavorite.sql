-- sp_IsUserItemFavorite @user_id, @item_id: 1 if the user marked the item as a favorite.
SELECT CAST(EXISTS (SELECT 1 FROM tblLearnerFavorites WHERE user_id = @user_id AND item_id = @item_id) AS bit) AS isFavorite;
