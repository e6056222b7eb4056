-- sp_GetUserItemCategoriesRating @userId, @itemId, @languageId, @mandatorId: the rating categories of the item (of its type and mandator, not left out for it; and deleted ones the user rated in) with the user's rating and comment in each, the title (for learners) and description in the language, whether a comment can be given, when the category was deleted, and the ratings all users (of @mandatorId when given) gave the item in it: average, count and the share in percent of each rating 1 to 5 (NULL without ratings)
SELECT c.id AS categoryId, mine.comment,
    (SELECT text FROM tblResources WHERE id = ifnull(c.titleForLearnersId, c.titleId) AND language_id = @languageId) AS title,
    (SELECT text FROM tblResources WHERE id = c.descriptionId AND language_id = @languageId) AS description,
    mine.rating, c.deleted, CAST(c.isCommentPossible AS bit) AS canComment,
    CAST(avg(r.rating) AS float) AS averageRating, CAST(count(r.id) AS int) AS totalRatings,
    CAST(100.0 * sum(r.rating = 1) / count(r.id) AS float) AS ratingBreakdown1,
    CAST(100.0 * sum(r.rating = 2) / count(r.id) AS float) AS ratingBreakdown2,
    CAST(100.0 * sum(r.rating = 3) / count(r.id) AS float) AS ratingBreakdown3,
    CAST(100.0 * sum(r.rating = 4) / count(r.id) AS float) AS ratingBreakdown4,
    CAST(100.0 * sum(r.rating = 5) / count(r.id) AS float) AS ratingBreakdown5
FROM vItemsCurrent i
JOIN tblRatingCategories c ON (c.mandator_id IS NULL OR c.mandator_id = i.mandator_id)
LEFT JOIN tblUsersItemsRatings mine ON mine.user_id = @userId AND mine.item_id = i.id AND mine.category_id = c.id AND mine.deleted IS NULL
LEFT JOIN (SELECT r.* FROM tblUsersItemsRatings r JOIN tableUsers u ON u.intUserCn = r.user_id
    WHERE r.item_id = @itemId AND r.deleted IS NULL AND (@mandatorId IS NULL OR u.mandator_id = @mandatorId)) r ON r.category_id = c.id
WHERE i.id = @itemId
  AND ((c.deleted IS NULL AND EXISTS (SELECT 1 FROM tblRatingCategoriesItemTypes t WHERE t.category_id = c.id AND t.itemType_id = i.itemType_id)
        AND NOT EXISTS (SELECT 1 FROM tblItemExcludedRatingCategories x WHERE x.item_id = i.id AND x.ratingCategory_id = c.id))
       OR (c.deleted IS NOT NULL AND EXISTS (SELECT 1 FROM tblUsersItemsRatings d WHERE d.user_id = @userId AND d.item_id = i.id AND d.category_id = c.id)))
GROUP BY c.id, mine.comment, mine.rating, c.titleId, c.titleForLearnersId, c.descriptionId, c.deleted, c.isCommentPossible, c.sortOrder
ORDER BY c.sortOrder;
