-- sp_AssignItemsToTopicArea @id, @itemIds (typeGuidSortedList: item, sort order), @mandator_id: the mandator's topic
-- area holds exactly these items in this order; return status 1 if the topic area is not the mandator's.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTopicAreas WHERE id = @id AND mandator_id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

DELETE FROM tblTopicAreaItems WHERE topicArea_id = @id AND @RETURN_VALUE = 0;
INSERT INTO tblTopicAreaItems (topicArea_id, item_id, sortOrder)
SELECT @id, s."key", MAX(ifnull(s."value", 0)) FROM @itemIds s
WHERE @RETURN_VALUE = 0 AND s."key" IS NOT NULL
GROUP BY s."key";
