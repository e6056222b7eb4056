-- sp_GetUserTrainingStatuses @userId: the user's current booking status (Training_id, TrainingTitle_id, StatusCode) in
-- each training that has not started yet (read by BOTraining.GetUserTrainingStatusesInTheFuture, e.g. after the user
-- was deleted).
SELECT s.training_id AS Training_id, t.trainingTitle_id AS TrainingTitle_id, s.statusCode AS StatusCode
FROM vUserTrainingLastStatus s
JOIN tblTrainings t ON t.id = s.training_id
WHERE s.user_id = @userId AND t.startDate > getdate()
ORDER BY t.startDate;
