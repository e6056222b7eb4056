-- sp_GetUserItemRatingMailData @user_id, @item_id, @language_id: what the mail about a user's rating of an item says: a row of the overall rating (the item's name, its type's name, the rating; no category) and one per category he rated (its title in the language, the rating, the comment)
SELECT ifnull(i.titleForLearners, i.title) AS name, t.name AS itemType, r.rating, r.comment,
    CASE WHEN r.category_id IS NOT NULL THEN ifnull((SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @language_id),
        (SELECT text FROM tblResources WHERE id = c.titleId ORDER BY language_id LIMIT 1)) END AS ratingCategoryName
FROM tblUsersItemsRatings r
JOIN vItemsCurrent i ON i.id = r.item_id
LEFT JOIN tblItemTypes t ON t.id = i.itemType_id
LEFT JOIN tblRatingCategories c ON c.id = r.category_id
WHERE r.user_id = @user_id AND r.item_id = @item_id AND r.deleted IS NULL
ORDER BY r.category_id IS NOT NULL, c.sortOrder;
