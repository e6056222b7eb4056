-- sp_GetTopicAreaInfoItems @topicArea_id, @user_id: the items of the topic area (not deleted, available for learners) in
-- their order, with their texts, trainer info and booking terms, whether the catalog offers each to the user
-- (isAvailable), whether he has it (isAssigned) and his booking state.
SELECT i.id, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.description, i.tag,
       i.educationTime, i.image_file_id, i.trainerInfo, i.costs, i.isPermissionRequired, i.maximumParticipants, tai.sortOrder,
       CAST(EXISTS (SELECT 1 FROM vUserCatalogItems ci WHERE ci.user_id = @user_id AND ci.item_id = i.id) AS bit) AS isAvailable,
       CAST(EXISTS (SELECT 1 FROM vUserItems ui WHERE ui.user_id = @user_id AND ui.item_id = i.id) AS bit) AS isAssigned,
       b.bookingState
FROM tblTopicAreaItems tai
JOIN vItemsCurrent i ON i.id = tai.item_id AND i.deleted IS NULL AND i.isAvailableForLearners = 1
LEFT JOIN tblUserItemBookings b ON b.item_id = i.id AND b.user_id = @user_id
WHERE tai.topicArea_id = @topicArea_id
ORDER BY tai.sortOrder, i.title;
