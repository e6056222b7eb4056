-- fn_GetUserCurriculumTopicAreas(@user_id, @mandator_id): the ids of the topic areas (not deleted; of the mandator, if given) that hold curriculum education offers the user has (vUserItems)
SELECT DISTINCT ta.id
FROM tblTopicAreas ta
JOIN tblTopicAreaEduOffers te ON te.topicArea_id = ta.id
JOIN vUserItems ui ON ui.item_id = te.eduOffer_id AND ui.user_id = @user_id
WHERE ta.deleted IS NULL AND (@mandator_id IS NULL OR ta.mandator_id = @mandator_id)
