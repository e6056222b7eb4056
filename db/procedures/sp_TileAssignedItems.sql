-- sp_TileAssignedItems @pUserId, @pMandatorId, @pPageIndex, @pRecordsPerPage, @pTopicAreaId, @pItemType_id,
-- @pStatusFilter (typeIntList of progress states), @recordsInDatabase (out): one page (0-based) of the items assigned
-- directly to the user that are not deleted and are available to learners (of the topic area and type, if given; with
-- @pStatusFilter those whose status for the user is one of them: the latest of tblStatusUserItemHistory, 1 in
-- progress, 2 passed, 3 failed; 0 untouched when there is none), newest assignment first: id, itemType_id,
-- image_file_id, titleForLearner, info (the description), startDate, endDate (the time the item is available in its module).
DROP TABLE IF EXISTS temp.assignedItemsFound;
CREATE TEMP TABLE assignedItemsFound AS
SELECT a.rowid AS rid
FROM tblUserItemAssignments a
JOIN vItemsCurrent i ON i.id = a.item_id
WHERE a.user_id = @pUserId AND i.deleted IS NULL AND i.isAvailableForLearners = 1
  AND (@pMandatorId IS NULL OR i.mandator_id = @pMandatorId)
  AND (@pTopicAreaId IS NULL OR i.id IN (SELECT item_id FROM tblTopicAreaItems WHERE topicArea_id = @pTopicAreaId))
  AND (@pItemType_id IS NULL OR i.itemType_id = @pItemType_id)
  AND (NOT EXISTS (SELECT 1 FROM @pStatusFilter)
       OR ifnull((SELECT h.status FROM tblStatusUserItemHistory h WHERE h.item_id = i.id AND h.user_id = @pUserId
                  ORDER BY h.startDate DESC LIMIT 1), 0) IN (SELECT id FROM @pStatusFilter));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.assignedItemsFound;

SELECT i.id, i.itemType_id, i.image_file_id, ifnull(i.titleForLearners, i.title) AS titleForLearner, i.description AS info,
       (SELECT MIN(mi.availableFrom) FROM tblModuleItems mi WHERE mi.item_id = i.id AND mi.isTempVersion = 0) AS startDate,
       (SELECT MAX(mi.availableTo) FROM tblModuleItems mi WHERE mi.item_id = i.id AND mi.isTempVersion = 0) AS endDate,
       a.assigned
FROM tblUserItemAssignments a
JOIN vItemsCurrent i ON i.id = a.item_id
WHERE a.rowid IN (SELECT rid FROM temp.assignedItemsFound)
ORDER BY a.assigned DESC, i.title
LIMIT ifnull(@pRecordsPerPage, -1) OFFSET ifnull(@pPageIndex, 0) * ifnull(@pRecordsPerPage, 0);

DROP TABLE temp.assignedItemsFound;
