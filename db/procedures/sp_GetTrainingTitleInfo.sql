-- sp_GetTrainingTitleInfo @trainingId: the training title of an event with its item data (current version)
SELECT tt.id, tt.id AS trainingTitle_id, t.id AS training_id, tt.mandator_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag,
    i.description, tt.workflow, tt.contents, tt.target, tt.approach, tt.participants, tt.duration, tt.department, tt.objective, tt.test_id,
    tt.eventFeedback_id, tt.trainingType_id, tt.protocolType_id, tt.allowReservation, tt.isArchived
FROM tblTrainings t JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id LEFT JOIN vItemsCurrent i ON i.id = tt.id
WHERE t.id = @trainingId;
