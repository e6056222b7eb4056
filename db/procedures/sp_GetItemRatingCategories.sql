-- sp_GetItemRatingCategories @itemId, @languageId, @includeCategoriesWithNoRatings, @includeTrainingUsersFromAllMandators: the rating categories of the item (of its type and mandator, not left out for it) with their title (for learners) and description in the language, whether comments were given in them, and the ratings users (of the item's mandator, of all mandators with @includeTrainingUsersFromAllMandators) gave the item in them: average, count and the share in percent of each rating 1 to 5 (NULL without ratings); without @includeCategoriesWithNoRatings only the categories rated
SELECT * FROM (
    SELECT c.id AS categoryId,
        (SELECT text FROM tblResources WHERE id = ifnull(c.titleForLearnersId, c.titleId) AND language_id = @languageId) AS categoryTitle,
        (SELECT text FROM tblResources WHERE id = c.descriptionId AND language_id = @languageId) AS categoryDescription,
        CAST(ifnull(max(r.comment IS NOT NULL AND r.comment <> ''), 0) AS bit) AS hasComments,
        CAST(avg(r.rating) AS float) AS averageRating, CAST(count(r.id) AS int) AS totalRatings,
        CAST(100.0 * sum(r.rating = 1) / count(r.id) AS float) AS ratingBreakdown1,
        CAST(100.0 * sum(r.rating = 2) / count(r.id) AS float) AS ratingBreakdown2,
        CAST(100.0 * sum(r.rating = 3) / count(r.id) AS float) AS ratingBreakdown3,
        CAST(100.0 * sum(r.rating = 4) / count(r.id) AS float) AS ratingBreakdown4,
        CAST(100.0 * sum(r.rating = 5) / count(r.id) AS float) AS ratingBreakdown5,
        c.sortOrder
    FROM vItemsCurrent i
    JOIN tblRatingCategoriesItemTypes t ON t.itemType_id = i.itemType_id
    JOIN tblRatingCategories c ON c.id = t.category_id AND c.deleted IS NULL AND (c.mandator_id IS NULL OR c.mandator_id = i.mandator_id)
    LEFT JOIN (SELECT r.* FROM tblUsersItemsRatings r JOIN tableUsers u ON u.intUserCn = r.user_id
        WHERE r.item_id = @itemId AND r.deleted IS NULL
          AND (ifnull(@includeTrainingUsersFromAllMandators, 0) = 1 OR u.mandator_id = (SELECT mandator_id FROM vItemsCurrent WHERE id = @itemId))) r
        ON r.category_id = c.id
    WHERE i.id = @itemId
      AND NOT EXISTS (SELECT 1 FROM tblItemExcludedRatingCategories x WHERE x.item_id = i.id AND x.ratingCategory_id = c.id)
    GROUP BY c.id, c.titleId, c.titleForLearnersId, c.descriptionId, c.isCommentPossible, c.sortOrder
) x WHERE ifnull(@includeCategoriesWithNoRatings, 1) = 1 OR x.totalRatings > 0
ORDER BY x.sortOrder;
