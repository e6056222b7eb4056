-- sp_SaveItemExcludedRatingCategories @item_id, @ratingCategoryIds (typeGuidList): replaces the rating categories
-- left out of the item's rating.
DELETE FROM tblItemExcludedRatingCategories WHERE item_id = @item_id;
INSERT INTO tblItemExcludedRatingCategories (item_id, ratingCategory_id)
SELECT DISTINCT @item_id, id FROM @ratingCategoryIds WHERE id IS NOT NULL;

SELECT 0 AS [@RETURN_VALUE];
