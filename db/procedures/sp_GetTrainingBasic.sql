-- sp_GetTrainingBasic @mandator_id, @training_id, @version: the basic data of an event with its item data and its title's title
SELECT t.id, t.id AS training_id, t.mandator_id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, i.description,
    ti.title AS trainingTitle, t.location, t.startDate, t.endDate, t.latestBookingDate, t.latestCancellation, t.visibleUntil,
    t.minParticipants, t.maxParticipants, t.maxWaitList, t.isPublished, t.isHiddenFromLearners, t.isArchived, t.isCancelled,
    t.isClosed, t.isMicroTraining, t.isVirtual, t.isMsTeams, t.isHybrid, t.organizer_id, t.organizer_id AS organizer,
    t.trainingLocation_id, t.externalLink, t.externalLinkLabel, t.isWaitingListAutomaticallyAdvanced, t.durationMinutes,
    t.courseUnits, t.bufferBefore, t.bufferAfter
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
WHERE t.id = @training_id;
