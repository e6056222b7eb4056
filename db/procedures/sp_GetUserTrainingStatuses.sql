-- sp_GetUserTrainingStatuses @userId: the user's status in the events to come (training_id, trainingTitle_id, statusCode)
SELECT s.training_id, t.trainingTitle_id, s.statusCode
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id
WHERE s.user_id = @userId AND t.startDate > getdate()
ORDER BY t.startDate;
