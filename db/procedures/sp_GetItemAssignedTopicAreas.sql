-- sp_GetItemAssignedTopicAreas @item_id, @mandator_id, @language_id, @defaultLanguage_id: the topic areas (id, title
-- in the language, else in the default language) of the mandator the item is assigned to.
SELECT ta.id, ifnull(tx.title, dx.title) AS title, tai.sortOrder
FROM tblTopicAreaItems tai
JOIN tblTopicAreas ta ON ta.id = tai.topicArea_id
LEFT JOIN tblTopicAreaTexts tx ON tx.topicArea_id = ta.id AND tx.language_id = @language_id
LEFT JOIN tblTopicAreaTexts dx ON dx.topicArea_id = ta.id AND dx.language_id = @defaultLanguage_id
WHERE tai.item_id = @item_id AND ta.mandator_id = @mandator_id AND ta.deleted IS NULL
ORDER BY ta.sortOrder;
