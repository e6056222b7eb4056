-- sp_SelectItemRatingOverview @mandatorId, @globalFilter1, @globalFilter2, @fromDateFilter, @toDateFilter, @itemTypeFilter, @ratingFilter, @isMultiMandator, @sortColumn, @isSortAscending, @pageIndex, @recordsPerpage, @trainingUsersFromAllMandators, @totalRecords OUTPUT: one page of the rated items: the average and count of the users’ overall ratings (of the mandator’s users unless multi-mandator or all mandators’ training users), in the date range and with the ratings given
SELECT (SELECT count(DISTINCT i.id)
    FROM vItemsCurrent i
    JOIN tblUsersItemsRatings r ON r.item_id = i.id AND r.category_id IS NULL AND r.deleted IS NULL
    JOIN tableUsers u ON u.intUserCn = r.user_id
    WHERE (@isMultiMandator = 1 OR i.mandator_id = @mandatorId)
      AND (@isMultiMandator = 1 OR ifnull(@trainingUsersFromAllMandators, 0) = 1 OR u.mandator_id = @mandatorId)
      AND (@itemTypeFilter IS NULL OR i.itemType_id = @itemTypeFilter)
      AND (@globalFilter1 IS NULL OR i.title LIKE @globalFilter1) AND (@globalFilter2 IS NULL OR i.title LIKE @globalFilter2)
      AND (@fromDateFilter IS NULL OR r.lastModified >= @fromDateFilter) AND (@toDateFilter IS NULL OR r.lastModified <= @toDateFilter)
      AND (NOT EXISTS (SELECT 1 FROM @ratingFilter) OR r.rating IN (SELECT id FROM @ratingFilter))) AS [@totalRecords];
SELECT i.id AS item_id, i.title, i.titleForLearners, i.itemType_id,
    CAST(avg(r.rating) AS float) AS averageRating, CAST(count(*) AS int) AS numberOfRatings, CAST(max(r.lastModified) AS datetime) AS lastModified
FROM vItemsCurrent i
JOIN tblUsersItemsRatings r ON r.item_id = i.id AND r.category_id IS NULL AND r.deleted IS NULL
JOIN tableUsers u ON u.intUserCn = r.user_id
WHERE (@isMultiMandator = 1 OR i.mandator_id = @mandatorId)
  AND (@isMultiMandator = 1 OR ifnull(@trainingUsersFromAllMandators, 0) = 1 OR u.mandator_id = @mandatorId)
  AND (@itemTypeFilter IS NULL OR i.itemType_id = @itemTypeFilter)
  AND (@globalFilter1 IS NULL OR i.title LIKE @globalFilter1) AND (@globalFilter2 IS NULL OR i.title LIKE @globalFilter2)
  AND (@fromDateFilter IS NULL OR r.lastModified >= @fromDateFilter) AND (@toDateFilter IS NULL OR r.lastModified <= @toDateFilter)
  AND (NOT EXISTS (SELECT 1 FROM @ratingFilter) OR r.rating IN (SELECT id FROM @ratingFilter))
GROUP BY i.id, i.title, i.titleForLearners, i.itemType_id
ORDER BY CASE WHEN @isSortAscending = 1 THEN CASE lower(ifnull(@sortColumn, 'title')) WHEN 'averagerating' THEN avg(r.rating) WHEN 'numberofratings' THEN count(*) WHEN 'lastmodified' THEN max(r.lastModified) ELSE i.title END END ASC,
    CASE WHEN ifnull(@isSortAscending, 0) = 0 THEN CASE lower(ifnull(@sortColumn, 'title')) WHEN 'averagerating' THEN avg(r.rating) WHEN 'numberofratings' THEN count(*) WHEN 'lastmodified' THEN max(r.lastModified) ELSE i.title END END DESC
LIMIT @recordsPerpage OFFSET @pageIndex * @recordsPerpage;
