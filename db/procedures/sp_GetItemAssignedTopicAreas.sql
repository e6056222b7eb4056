-- sp_GetItemAssignedTopicAreas @item_id, @mandator_id, @language_id, @defaultLanguage_id: the topic areas (id, title
-- in the language, else in the default language) of the mandator the item is assigned to.
SELECT ta.id, ifnull(tx.text, dx.text) AS title, tai.sortOrder
FROM tblTopicAreaItems tai
JOIN tblTopicAreas ta ON ta.id = tai.topicArea_id
LEFT JOIN tblResources tx ON tx.id = ta.localizedTitle_id AND tx.language_id = @language_id
LEFT JOIN tblResources dx ON dx.id = ta.localizedTitle_id AND dx.language_id = @defaultLanguage_id
WHERE tai.item_id = @item_id AND ta.mandator_id = @mandator_id AND ta.deleted IS NULL
ORDER BY ta.sortOrder;
