-- sp_GetItemExcludedRatingCategories @item_id, @language_id: the rating categories left out of the rating of the item
-- (ratingCategory_id, the title in the language).
SELECT e.ratingCategory_id, r.text AS title
FROM tblItemExcludedRatingCategories e
LEFT JOIN tblRatingCategories rc ON rc.id = e.ratingCategory_id
LEFT JOIN tblResources r ON r.id = rc.titleId AND r.language_id = @language_id
WHERE e.item_id = @item_id;
