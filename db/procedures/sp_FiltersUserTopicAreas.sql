-- sp_FiltersUserTopicAreas @userId, @languageId, @fallbackLyngugeId: the topic areas (id, titleForLearner: the title
-- for learners in the language, else in the fallback language, else the title) that hold items the user has
-- (vUserItems), to filter his items by; not deleted, in their order.
SELECT ta.id, ifnull(ifnull(tl.text, ftl.text), ifnull(t.text, ft.text)) AS titleForLearner
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLyngugeId
LEFT JOIN tblResources tl ON tl.id = ta.localizedTitleForLearners_id AND tl.language_id = @languageId
LEFT JOIN tblResources ftl ON ftl.id = ta.localizedTitleForLearners_id AND ftl.language_id = @fallbackLyngugeId
WHERE ta.deleted IS NULL
  AND ta.id IN (SELECT tai.topicArea_id FROM tblTopicAreaItems tai JOIN vUserItems ui ON ui.item_id = tai.item_id WHERE ui.user_id = @userId)
ORDER BY ta.sortOrder;
