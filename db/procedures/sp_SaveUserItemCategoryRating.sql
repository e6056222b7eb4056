-- sp_SaveUserItemCategoryRating @user_id, @item_id, @rating, @category_id, @comment: a user’s rating of an item, overall (no category) or in a category; rating again replaces it; 1 when the rating is not 1 to 5
SELECT CASE WHEN @rating BETWEEN 1 AND 5 THEN 0 ELSE 1 END AS [@RETURN_VALUE];
UPDATE tblUsersItemsRatings SET rating = @rating, comment = @comment, lastModified = getdate()
WHERE @RETURN_VALUE = 0 AND user_id = @user_id AND item_id = @item_id AND category_id IS @category_id AND deleted IS NULL;
INSERT INTO tblUsersItemsRatings (id, user_id, item_id, category_id, rating, comment, lastModified)
SELECT newid(), @user_id, @item_id, @category_id, @rating, @comment, getdate()
WHERE @RETURN_VALUE = 0 AND NOT EXISTS (SELECT 1 FROM tblUsersItemsRatings
    WHERE user_id = @user_id AND item_id = @item_id AND category_id IS @category_id AND deleted IS NULL);
