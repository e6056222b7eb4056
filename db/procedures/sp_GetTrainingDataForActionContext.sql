-- sp_GetTrainingDataForActionContext @event_id: the data of an event the training actions work with (TrainingActionContextData), with the free seats of its waiting list
SELECT i.title, i.titleForLearners, i.description, t.startDate, t.endDate, t.location, t.isClosed, t.isCancelled, t.organizer_id,
    t.maxWaitList, CAST(max(0, ifnull(t.maxWaitList, 0) - s.waitingCount) AS int) AS trainingFreeWaitlistSeats, t.isMicroTraining,
    t.latestCancellation, t.trainingLocation_id, t.trainingTitle_id, i.tag, t.bufferBefore, t.bufferAfter, i.isPermissionRequired,
    t.hintsForParticipants, t.organizationalInfo, t.externalLink, t.externalLinkLabel, t.isWaitingListAutomaticallyAdvanced,
    t.isMsTeams, t.isHybrid, t.isVirtual, t.activity_id, t.group_id
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE t.id = @event_id;
