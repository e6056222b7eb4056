-- sp_GetUserItemRating @user_id, @item_id: an item as the user rates it: its title for learners, description, type, the user’s overall rating, whether rating categories apply to it, whether it can be rated, its image
SELECT ifnull(i.titleForLearners, i.title) AS itemTitleForLearners, i.description AS itemDescription, i.itemType_id,
    (SELECT r.rating FROM tblUsersItemsRatings r WHERE r.user_id = @user_id AND r.item_id = i.id AND r.category_id IS NULL AND r.deleted IS NULL) AS userRating,
    CAST(EXISTS (SELECT 1 FROM tblRatingCategories c JOIN tblRatingCategoriesItemTypes t ON t.category_id = c.id
        WHERE t.itemType_id = i.itemType_id AND c.deleted IS NULL AND (c.mandator_id IS NULL OR c.mandator_id = i.mandator_id)
          AND NOT EXISTS (SELECT 1 FROM tblItemExcludedRatingCategories x WHERE x.item_id = i.id AND x.ratingCategory_id = c.id)) AS bit) AS hasCategories,
    CAST(i.isRateable AS int) AS isRateable, i.image_file_id AS image
FROM vItemsCurrent i WHERE i.id = @item_id;
