-- sp_GetUserTrainingStatusDate @trainingId, @userIds: when each of the given users got his current status in an event (userId, actionTime)
SELECT s.user_id AS userId, s.actionTime
FROM vUserTrainingLastStatus s
WHERE s.training_id = @trainingId AND s.user_id IN (SELECT id FROM @userIds)
ORDER BY s.user_id;
