-- sp_TileEducationTimeItems @userId, @mandatorId, @pageIndex, @recordsPerPage, @itemType (100: all), @qualificationId,
-- @nowReadyForScore, @availableItemTypesForQualifications (typeIntList), @recordsInDatabase (out): one page (0-based)
-- of the items with education time the user is assigned, of the item types that count for qualifications (and of
-- @itemType, of the qualification if given; with @nowReadyForScore 1 only those available by now): id, itemType_id,
-- image_file_id, titleForLearner, description, educationTime, availableFrom, trainingCount.
DROP TABLE IF EXISTS temp.educationTimeItemsFound;
CREATE TEMP TABLE educationTimeItemsFound AS
SELECT a.rowid AS rid
FROM tblUserItemAssignments a
JOIN vItemsCurrent i ON i.id = a.item_id
WHERE a.user_id = @userId AND i.mandator_id = @mandatorId AND i.deleted IS NULL AND i.educationTime > 0
  AND (@itemType IS NULL OR @itemType = 100 OR i.itemType_id = @itemType)
  AND (NOT EXISTS (SELECT 1 FROM @availableItemTypesForQualifications)
       OR i.itemType_id IN (SELECT id FROM @availableItemTypesForQualifications))
  AND (@qualificationId IS NULL OR i.id IN (SELECT item_id FROM tblQualificationsItems WHERE qualification_id = @qualificationId))
  AND (ifnull(@nowReadyForScore, 0) = 0 OR NOT EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.item_id = i.id
                                                       AND mi.isTempVersion = 0 AND mi.availableFrom > getdate()));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.educationTimeItemsFound;

SELECT i.id, i.itemType_id, i.image_file_id, ifnull(i.titleForLearners, i.title) AS titleForLearner, i.description,
       i.educationTime, (SELECT MIN(mi.availableFrom) FROM tblModuleItems mi WHERE mi.item_id = i.id AND mi.isTempVersion = 0) AS availableFrom,
       NULL AS trainingCount
FROM tblUserItemAssignments a
JOIN vItemsCurrent i ON i.id = a.item_id
WHERE a.rowid IN (SELECT rid FROM temp.educationTimeItemsFound)
ORDER BY i.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);

DROP TABLE temp.educationTimeItemsFound;
