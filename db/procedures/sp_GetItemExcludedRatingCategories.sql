-- sp_GetItemExcludedRatingCategories @item_id, @language_id: the rating categories left out of the item's rating.
SELECT ratingCategory_id, @language_id AS language_id
FROM tblItemExcludedRatingCategories
WHERE item_id = @item_id;
