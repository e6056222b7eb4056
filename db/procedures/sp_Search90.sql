-- sp_Search90 @user_id, @language_id, @mandator_id, @multiMandator, @searchTypes typeIntList, @search_id, @cachingTimeSpan, @searchValues typeStringList, @searchMode: searches the items available to learners of the mandator (of all mandators when multi-mandator) whose title, title for learners or description hold every search value (the LIKE escapes [%] [_] [[] []] [^] of the caller match those characters themselves), of the item types given (ranked by the values in their titles, items of the language first; only when the mandator searches the database, @searchMode 1); the same search of the user within @cachingTimeSpan seconds reuses its results (recalculateSearch 0), unless they were all dropped (sp_DeleteSearchResultsPhysical)
SELECT ifnull((SELECT group_concat(text, '|') FROM (SELECT text FROM @searchValues ORDER BY text)), '') || '#'
    || ifnull((SELECT group_concat(id, ',') FROM (SELECT id FROM @searchTypes ORDER BY id)), '') || '#' || ifnull(@multiMandator, 0) AS [@searchKey];
SELECT (SELECT s.id FROM tblSearches s WHERE s.user_id = @user_id AND s.searchKey = @searchKey
    AND s.created >= DATEADD(second, -ifnull(@cachingTimeSpan, 0), getdate())
    AND EXISTS (SELECT 1 FROM tblSearchResults r WHERE r.search_id = s.id) ORDER BY s.created DESC LIMIT 1) AS [@existing];
SELECT ifnull(@existing, @search_id) AS [@search_id];
DELETE FROM tblSearchResults WHERE search_id = @search_id AND @existing IS NULL;
INSERT INTO tblSearches (id, user_id, mandator_id, searchKey, created)
SELECT @search_id, @user_id, @mandator_id, @searchKey, getdate()
WHERE @existing IS NULL AND NOT EXISTS (SELECT 1 FROM tblSearches WHERE id = @search_id);
UPDATE tblSearches SET searchKey = @searchKey, created = getdate() WHERE id = @search_id AND @existing IS NULL;
INSERT INTO tblSearchResults (user_id, item_id, search_id, rank, created)
SELECT @user_id, i.id, @search_id,
    (SELECT count(*) FROM (SELECT '%' || text || '%' AS pattern FROM @searchValues) v WHERE i.title LIKE v.pattern OR i.titleForLearners LIKE v.pattern)
        + CASE WHEN i.language_id = @language_id THEN 1 ELSE 0 END, getdate()
FROM vItemsCurrent i
WHERE @existing IS NULL AND (ifnull(@searchMode, 1) & 1) = 1 AND i.deleted IS NULL AND i.isAvailableForLearners = 1
  AND (@multiMandator = 1 OR i.mandator_id = @mandator_id)
  AND (NOT EXISTS (SELECT 1 FROM @searchTypes) OR i.itemType_id IN (SELECT id FROM @searchTypes))
  AND NOT EXISTS (SELECT 1 FROM (SELECT '%' || text || '%' AS pattern FROM @searchValues) v WHERE NOT (i.title LIKE v.pattern
      OR ifnull(i.titleForLearners, '') LIKE v.pattern OR ifnull(i.description, '') LIKE v.pattern));
SELECT @search_id AS search_id, CAST(CASE WHEN @existing IS NULL THEN 1 ELSE 0 END AS int) AS recalculateSearch;
