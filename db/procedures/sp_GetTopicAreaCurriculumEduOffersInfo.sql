-- sp_GetTopicAreaCurriculumEduOffersInfo @topicArea_id, @user_id, @mandator_id: the curriculum education offers of the
-- topic area (of the mandator, if given; not deleted) in their order, with their texts, whether they are published
-- (available for learners), how many modules they hold and whether the user has each (isAssignedToUser).
SELECT i.id, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.description, i.tag,
       i.image_file_id, i.educationTime, i.trainerInfo, i.isAvailableForLearners AS isPublished, te.sortOrder,
       CAST((SELECT COUNT(*) FROM tblEduOfferModules em WHERE em.eduOffer_id = i.id AND em.isTempVersion = 0) AS int) AS moduleCount,
       CAST(EXISTS (SELECT 1 FROM vUserItems ui WHERE ui.user_id = @user_id AND ui.item_id = i.id) AS bit) AS isAssignedToUser
FROM tblTopicAreaEduOffers te
JOIN tblTopicAreas ta ON ta.id = te.topicArea_id
JOIN vItemsCurrent i ON i.id = te.eduOffer_id AND i.deleted IS NULL
WHERE te.topicArea_id = @topicArea_id AND (@mandator_id IS NULL OR ta.mandator_id = @mandator_id)
ORDER BY te.sortOrder, i.title;
