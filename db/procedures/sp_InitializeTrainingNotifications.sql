-- sp_InitializeTrainingNotifications @mandator_id, @workflowType, @tblNotificationTypeIDs, @multiMandator: prepares the notifications of the given types for the mandator's events to come (of titles with that workflow)
INSERT OR IGNORE INTO tblTrainingNotifications (training_id, mandator_id, notificationType_id, initialized)
SELECT t.id, @mandator_id, n.id, getdate()
FROM tblTrainings t JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id CROSS JOIN @tblNotificationTypeIDs n
WHERE (t.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1) AND tt.workflow = @workflowType
    AND t.isCancelled = 0 AND ifnull(t.endDate, t.startDate) > getdate();
