-- sp_GetTrainingBasic @mandator_id, @training_id, @version: the basic data of an event that @mandator_id may use (its own, of a title shared with it, or any when its trainings are multi-mandator: setting Trainings.MultiMandator) with its item data (of version @version, NULL: the current one) and its title's title
SELECT t.id, t.id AS training_id, t.mandator_id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, i.description,
    ti.title AS trainingTitle, t.location, t.startDate, t.endDate, t.latestBookingDate, t.latestCancellation, t.visibleUntil,
    t.minParticipants, t.maxParticipants, t.maxWaitList, t.isPublished, t.isHiddenFromLearners, t.isArchived, t.isCancelled,
    t.isClosed, t.isMicroTraining, t.isVirtual, t.isMsTeams, t.isHybrid, t.organizer_id, t.organizer_id AS organizer,
    t.trainingLocation_id, t.externalLink, t.externalLinkLabel, t.isWaitingListAutomaticallyAdvanced, t.durationMinutes,
    t.courseUnits, t.bufferBefore, t.bufferAfter
FROM tblTrainings t LEFT JOIN tblItems i ON i.id = t.id AND (i.version = @version OR (@version IS NULL AND i.isTempVersion = 0
    AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = t.id AND x.isTempVersion = 0))) LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
WHERE t.id = @training_id
    AND dbo.fn_IsTrainingOfMandator(@mandator_id, t.id) = 1;
