-- sp_Search90RequestEntries @language_id, @search_id, @cursorPos, @recordsPerPage, @recordsInDatabase (in/out), @calculateRank, @contentType, @educationTime, @searchTypes typeIntList: one page of the items a search found (all, assigned to the user, booked, bookable; giving education time or not; of the item types given), ranked by the search values in their titles when asked, items of the language first
DROP TABLE IF EXISTS temp.searchEntriesFound;
CREATE TEMP TABLE searchEntriesFound AS
SELECT r.rowid AS rid
FROM tblSearchResults r JOIN vItemsCurrent i ON i.id = r.item_id
WHERE r.search_id = @search_id
  AND (NOT EXISTS (SELECT 1 FROM @searchTypes) OR i.itemType_id IN (SELECT id FROM @searchTypes))
  AND (ifnull(@contentType, 0) = 0
       OR (@contentType = 1 AND EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.user_id = r.user_id AND a.item_id = i.id))
       OR (@contentType = 2 AND EXISTS (SELECT 1 FROM tblUserItemBookings b WHERE b.user_id = r.user_id AND b.item_id = i.id))
       OR (@contentType = 3 AND NOT EXISTS (SELECT 1 FROM tblUserItemBookings b WHERE b.user_id = r.user_id AND b.item_id = i.id)))
  AND (ifnull(@educationTime, 0) = 0 OR (@educationTime = 1 AND i.educationTime > 0) OR (@educationTime = 2 AND i.educationTime = 0));

SELECT count(*) AS [@recordsInDatabase] FROM temp.searchEntriesFound;

SELECT i.id, i.id AS item_id, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearner, i.description,
    CAST(CASE WHEN @calculateRank = 1 THEN r.rank ELSE 0 END AS int) AS rank,
    CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.user_id = r.user_id AND a.item_id = i.id) AS int) AS isAssigned,
    0 AS hasSubItems, 0 AS blockedPrecondition, 0 AS blockedModuleTimeRestriction, 0 AS blockedLearningRecommendation
FROM tblSearchResults r JOIN vItemsCurrent i ON i.id = r.item_id
WHERE r.rowid IN (SELECT rid FROM temp.searchEntriesFound)
ORDER BY CASE WHEN @calculateRank = 1 THEN r.rank ELSE 0 END DESC, CASE WHEN i.language_id = @language_id THEN 0 ELSE 1 END, i.title
LIMIT @recordsPerPage OFFSET ifnull(@cursorPos, 0);

DROP TABLE temp.searchEntriesFound;
