-- sp_GetUserTrainingWaitList @usersIds: the events the given users wait for a seat of (Training_id, TrainingTitle_id, StatusCode S27_IS_WAITING), events
-- not yet started, by start
SELECT s.training_id AS Training_id, t.trainingTitle_id AS TrainingTitle_id, s.statusCode AS StatusCode
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id
WHERE s.user_id IN (SELECT id FROM @usersIds) AND s.statusCode = 'S27_IS_WAITING' AND t.startDate > getdate()
ORDER BY t.startDate, s.user_id;
