-- sp_SelectItemRatingComments @item_id, @category_id, @mandator_id, @dateDescending, @ratingFilter typeIntList, @commentFilter, @authorNameFilter1, @authorNameFilter2, @dateFrom, @dateTo, @pageIndex, @recordsPerPage, @totalRecords OUTPUT, @onlyNonEmptyComments, @areRatingsAnonymous: one page of the users' ratings of the item in the category (the empty guid: the overall ratings) with their comments (id, user_id, rating, comment, lastModified, AuthorName: the user's name, NULL when the ratings are anonymous or the user is deleted), of the mandator's users when given, with the ratings given, in the date range, filtered by comment and author name, only those with a comment when asked; newest first unless @dateDescending is 0
DROP TABLE IF EXISTS temp.rcComments;
CREATE TEMP TABLE rcComments AS
SELECT r.id, r.user_id, r.rating, r.comment, r.lastModified,
    CASE WHEN ifnull(@areRatingsAnonymous, 1) = 0 AND u.deleted = 0 THEN u.firstname || ' ' || u.lastname END AS AuthorName
FROM tblUsersItemsRatings r
JOIN tableUsers u ON u.intUserCn = r.user_id
WHERE r.item_id = @item_id AND r.deleted IS NULL
  AND (r.category_id = @category_id OR (r.category_id IS NULL AND @category_id = '00000000-0000-0000-0000-000000000000'))
  AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
  AND (NOT EXISTS (SELECT 1 FROM @ratingFilter) OR r.rating IN (SELECT id FROM @ratingFilter))
  AND (@commentFilter IS NULL OR r.comment LIKE @commentFilter)
  AND (@authorNameFilter1 IS NULL OR u.firstname || ' ' || u.lastname LIKE @authorNameFilter1)
  AND (@authorNameFilter2 IS NULL OR u.firstname || ' ' || u.lastname LIKE @authorNameFilter2)
  AND (@dateFrom IS NULL OR r.lastModified >= @dateFrom) AND (@dateTo IS NULL OR r.lastModified <= @dateTo)
  AND (ifnull(@onlyNonEmptyComments, 0) = 0 OR (r.comment IS NOT NULL AND r.comment <> ''));
SELECT count(*) AS [@totalRecords] FROM rcComments;
SELECT CAST(id AS uniqueidentifier) AS id, CAST(user_id AS int) AS user_id, CAST(rating AS int) AS rating, CAST(comment AS nvarchar) AS comment,
    CAST(lastModified AS datetime) AS lastModified, CAST(AuthorName AS nvarchar) AS AuthorName FROM rcComments
ORDER BY CASE WHEN ifnull(@dateDescending, 1) = 1 THEN lastModified END DESC, CASE WHEN @dateDescending = 0 THEN lastModified END ASC
LIMIT @recordsPerPage OFFSET @pageIndex * @recordsPerPage;
