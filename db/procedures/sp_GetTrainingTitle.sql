-- sp_GetTrainingTitle @id, @version: the training title with its item data (of version @version, NULL: the current one) and the number of its events (no costs of the old kind: oldCosts NULL; protocol types are not versioned: protocolType_version NULL)
SELECT tt.id, tt.id AS trainingTitle_id, tt.mandator_id, i.title, i.titleForLearners, i.titleForLearners AS titleForLearnersAdmin, i.tag, i.tag2,
    i.description, i.learningType_id, i.learningContent, i.costs, i.cancellationPolicy, i.requirements, i.infoUrl, i.isAvailableForEduCatalog, i.educationTime, tt.workflow, tt.contents,
    tt.target, tt.approach, tt.participants, tt.participantCount, tt.duration, tt.durationMinutes, tt.trainers, tt.test_id,
    tt.test_id AS testId, tt.department, tt.showInCurriculum, tt.invitationMailTemplate_id, tt.onlyQualifiedTrainersAllowed,
    tt.maxEventDurationDays, tt.protocolType_id, tt.notificationMailAddresses, tt.isWaitingListAutomaticallyAdvanced,
    tt.allowReservation, tt.eventFeedback_id, tt.eventFeedbackStartWeeks, tt.eventFeedbackRepeatWeeks, tt.eventFeedbackEndMonths,
    tt.trainingType_id, tt.trainingType_id AS trainingTypeId, tt.calendarColor, tt.isArchived, tt.neededSeatsClosed,
    tt.endFeedbackReminderMonths, tt.objective, NULL AS oldCosts, NULL AS protocolType_version, tt.created, tt.createdBy_user_id, tt.changed, tt.changedBy_user_id,
    CAST((SELECT COUNT(*) FROM tblTrainings t WHERE t.trainingTitle_id = tt.id) AS int) AS trainingEvents
FROM tblTrainingTitles tt LEFT JOIN tblItems i ON i.id = tt.id AND (i.version = @version OR (@version IS NULL AND i.isTempVersion = 0
    AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = tt.id AND x.isTempVersion = 0)))
WHERE tt.id = @id;
