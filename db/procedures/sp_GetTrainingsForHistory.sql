-- sp_GetTrainingsForHistory @mandator_id, @user_id: the events of the mandator in which the user has a status, with his current status (statusCode) and when it was set (actionTime), the latest first
SELECT t.id, t.trainingTitle_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, t.location, t.startDate, t.endDate,
    s.statusCode, s.actionTime, s.educationTime
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE s.user_id = @user_id AND t.mandator_id = @mandator_id
ORDER BY t.startDate DESC;
