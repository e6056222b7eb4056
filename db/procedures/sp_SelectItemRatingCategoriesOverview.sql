-- sp_SelectItemRatingCategoriesOverview @userItemRating_id, @mandator_id, @language_id, @globalFilter, @dateFrom, @dateTo, @pageIndex, @recordsPerPage, @totalRecords OUTPUT: one page of the rating categories users rated items in, per item and category (of the item of the overall rating @userItemRating_id when given; of the mandator's items when given): the category's title in the language, the average and count of the ratings (of the mandator's users when given) in the date range, how many carry a comment, the last; filtered by item or category title
DROP TABLE IF EXISTS temp.rcOverview;
CREATE TEMP TABLE rcOverview AS
SELECT i.id AS item_id, i.title AS itemTitle, c.id AS category_id,
    (SELECT text FROM tblResources WHERE id = c.titleId AND language_id = @language_id) AS title,
    CAST(avg(r.rating) AS float) AS averageRating, CAST(count(*) AS int) AS numberOfRatings,
    CAST(sum(r.comment IS NOT NULL AND r.comment <> '') AS int) AS numberOfComments,
    CAST(max(r.lastModified) AS datetime) AS lastModified, c.sortOrder
FROM tblUsersItemsRatings r
JOIN tblRatingCategories c ON c.id = r.category_id
JOIN vItemsCurrent i ON i.id = r.item_id
JOIN tableUsers u ON u.intUserCn = r.user_id
WHERE r.deleted IS NULL
  AND (@userItemRating_id IS NULL OR r.item_id = (SELECT item_id FROM tblUsersItemsRatings WHERE id = @userItemRating_id))
  AND (@mandator_id IS NULL OR (i.mandator_id = @mandator_id AND u.mandator_id = @mandator_id))
  AND (@dateFrom IS NULL OR r.lastModified >= @dateFrom) AND (@dateTo IS NULL OR r.lastModified <= @dateTo)
GROUP BY i.id, i.title, c.id, c.titleId, c.sortOrder;
DELETE FROM rcOverview WHERE @globalFilter IS NOT NULL AND @globalFilter <> ''
    AND ifnull(title, '') NOT LIKE '%' || @globalFilter || '%' AND itemTitle NOT LIKE '%' || @globalFilter || '%';
SELECT count(*) AS [@totalRecords] FROM rcOverview;
SELECT CAST(item_id AS uniqueidentifier) AS item_id, itemTitle, CAST(category_id AS uniqueidentifier) AS category_id, title, CAST(averageRating AS float) AS averageRating, numberOfRatings, numberOfComments,
    CAST(lastModified AS datetime) AS lastModified
FROM rcOverview ORDER BY itemTitle, sortOrder
LIMIT @recordsPerPage OFFSET @pageIndex * @recordsPerPage;
