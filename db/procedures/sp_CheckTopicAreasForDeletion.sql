-- sp_CheckTopicAreasForDeletion @items (typeGuidList), @mandatorId, @languageId, @fallbackLanguageId: the titles (in the
-- language, else the fallback one) of those of the mandator's topic areas given (not deleted) that still hold items or
-- curriculum education offers, which their deletion would take off them.
SELECT ifnull(t.text, ft.text) AS title
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
WHERE ta.id IN (SELECT id FROM @items) AND ta.mandator_id = @mandatorId AND ta.deleted IS NULL
  AND (EXISTS (SELECT 1 FROM tblTopicAreaItems tai WHERE tai.topicArea_id = ta.id)
       OR EXISTS (SELECT 1 FROM tblTopicAreaEduOffers te WHERE te.topicArea_id = ta.id))
ORDER BY ta.sortOrder;
