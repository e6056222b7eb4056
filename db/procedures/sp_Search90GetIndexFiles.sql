-- sp_Search90GetIndexFiles @mandator_id, @searchTypes typeIntList: the content files (item id, physical path) of the items of the mandator available to learners, of the item types given
SELECT f.item_id, f.filePath
FROM tblSearchIndexFiles f JOIN vItemsCurrent i ON i.id = f.item_id
WHERE i.mandator_id = @mandator_id AND i.deleted IS NULL AND i.isAvailableForLearners = 1
  AND (NOT EXISTS (SELECT 1 FROM @searchTypes) OR i.itemType_id IN (SELECT id FROM @searchTypes))
ORDER BY f.item_id, f.filePath;
