-- sp_GetTrainingEventsSimple @mandator_id, @multiMandator, @current_user_id, @workflow, @year, @trainingType_id, @trainingTitle_id, @trainer_id, @orgUnitIds, @targetGroupIds, @isAuthorizedForAllTgsContent, @onlyWithParticipatedUsers, @onlyWithUserFeedback, @onlyWithTest, @fromDate, @untilDate, @onlyPublished, @onlyArchived, @onlyClosed, @onlyMicroTrainings, @childManagersOnly: the training events (id, title, dates, title, flags) that sp_FilterTrainingEvents finds for these filters (@orgUnitIds typeGuidList, @targetGroupIds typeIntList: read there as they were passed), by start date
EXEC sp_FilterTrainingEvents @mandator_id = @mandator_id, @multiMandator = @multiMandator, @current_user_id = @current_user_id, @workflow = @workflow, @year = @year, @trainingType_id = @trainingType_id, @trainingTitle_id = @trainingTitle_id, @trainer_id = @trainer_id, @isAuthorizedForAllTgsContent = @isAuthorizedForAllTgsContent, @onlyWithParticipatedUsers = @onlyWithParticipatedUsers, @onlyWithUserFeedback = @onlyWithUserFeedback, @onlyWithTest = @onlyWithTest, @fromDate = @fromDate, @untilDate = @untilDate, @onlyPublished = @onlyPublished, @onlyArchived = @onlyArchived, @onlyClosed = @onlyClosed, @onlyMicroTrainings = @onlyMicroTrainings, @childManagersOnly = @childManagersOnly

SELECT t.id, t.mandator_id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, t.location, t.startDate, t.endDate,
    t.isPublished, t.isArchived, t.isCancelled, t.isClosed, t.isMicroTraining
FROM temp.trainingEventsByFilter f JOIN tblTrainings t ON t.id = f.id LEFT JOIN vItemsCurrent i ON i.id = t.id
ORDER BY t.startDate, i.title;

DROP TABLE temp.trainingEventsByFilter;
