-- sp_GetAllUsersIdsAvailableForTraining @trainingId: the ids of the users (not deleted) who have the training event or
-- its training title (as sp_GetAllUsersIdsAvailableForItem tells who has an item).
SELECT DISTINCT ui.user_id
FROM tblTrainings t
JOIN vUserItems ui ON ui.item_id IN (t.id, t.trainingTitle_id)
JOIN v_Users u ON u.intUserCn = ui.user_id
WHERE t.id = @trainingId
ORDER BY ui.user_id;
