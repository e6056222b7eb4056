-- sp_Search90SimpleData @user_id, @mandator_id, @multiMandator, @searchTypes typeIntList, @search_id, @cachingTimeSpan, @searchSuggestion, @searchSuggestionCount, @searchValues typeStringList: the suggestions of the search box: the items available to learners of the mandator (of all mandators when multi-mandator), of the item types given, whose title or title for learners holds every search value; stored as the results of the search @search_id (so that its result list shows them), the same suggestion search of the user within @cachingTimeSpan seconds reuses its stored results; answers the search's id with its items (@searchSuggestion 1: at most @searchSuggestionCount, best first)
SELECT ifnull((SELECT group_concat(text, '|') FROM (SELECT text FROM @searchValues ORDER BY text)), '') || '#'
    || ifnull((SELECT group_concat(id, ',') FROM (SELECT id FROM @searchTypes ORDER BY id)), '') || '#' || ifnull(@multiMandator, 0) || '#titles' AS [@searchKey];
SELECT (SELECT s.id FROM tblSearches s WHERE s.user_id = @user_id AND s.searchKey = @searchKey
    AND s.created >= DATEADD(second, -ifnull(@cachingTimeSpan, 0), getdate()) ORDER BY s.created DESC LIMIT 1) AS [@existing];
SELECT ifnull(@existing, @search_id) AS [@search_id];
DELETE FROM tblSearchResults WHERE search_id = @search_id AND @existing IS NULL;
DELETE FROM tblSearches WHERE id = @search_id AND @existing IS NULL;
INSERT INTO tblSearches (id, user_id, mandator_id, searchKey, created)
SELECT @search_id, @user_id, @mandator_id, @searchKey, getdate() WHERE @existing IS NULL;
INSERT INTO tblSearchResults (user_id, item_id, search_id, rank, created)
SELECT @user_id, i.id, @search_id,
    (SELECT count(*) FROM @searchValues v WHERE i.title LIKE '%' || v.text || '%'), getdate()
FROM vItemsCurrent i
WHERE @existing IS NULL AND i.deleted IS NULL AND i.isAvailableForLearners = 1
  AND (@multiMandator = 1 OR i.mandator_id = @mandator_id)
  AND (NOT EXISTS (SELECT 1 FROM @searchTypes) OR i.itemType_id IN (SELECT id FROM @searchTypes))
  AND NOT EXISTS (SELECT 1 FROM @searchValues v WHERE NOT (i.title LIKE '%' || v.text || '%'
      OR ifnull(i.titleForLearners, '') LIKE '%' || v.text || '%'));
SELECT r.search_id, i.id AS item_id, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearner, r.rank
FROM tblSearchResults r JOIN vItemsCurrent i ON i.id = r.item_id
WHERE r.search_id = @search_id
ORDER BY r.rank DESC, i.title
LIMIT CASE WHEN @searchSuggestion = 1 THEN ifnull(@searchSuggestionCount, -1) ELSE -1 END;
