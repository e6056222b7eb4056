-- sp_GetTopicAreaItems @id, @mandator_id: the items (item_id, sortOrder, title, itemType_id) of the mandator's topic area.
SELECT tai.item_id, tai.sortOrder, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.itemType_id, i.tag
FROM tblTopicAreaItems tai
JOIN tblTopicAreas ta ON ta.id = tai.topicArea_id
LEFT JOIN vItemsCurrent i ON i.id = tai.item_id
WHERE tai.topicArea_id = @id AND ta.mandator_id = @mandator_id
ORDER BY tai.sortOrder;
