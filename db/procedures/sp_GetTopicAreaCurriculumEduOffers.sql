-- sp_GetTopicAreaCurriculumEduOffers @id, @mandator_id: the curriculum education offers (eduOffer_id, sortOrder) of the
-- mandator's topic area.
SELECT te.eduOffer_id, te.sortOrder
FROM tblTopicAreaEduOffers te
JOIN tblTopicAreas ta ON ta.id = te.topicArea_id
WHERE te.topicArea_id = @id AND ta.mandator_id = @mandator_id
ORDER BY te.sortOrder;
