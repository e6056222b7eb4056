-- sp_ChangeTrainingTitle @id, @contents, @target, @approach, @participants, @participantCount, @duration, @durationMinutes, @trainers, @testId, @department, @showInCurriculum, @current_user_id, @invitationMailTemplate_id, @onlyQualifiedTrainersAllowed, @maxEventDurationDays, @protocolType_id, @notificationMailAddresses, @isWaitingListAutomaticallyAdvanced, @allowReservation, @eventFeedback_id, @eventFeedbackStartWeeks, @eventFeedbackRepeatWeeks, @eventFeedbackEndMonths, @trainingTypeId, @neededSeatsClosed, @calendarColor, @isArchived, @endFeedbackReminderMonths, @objective: changes a training title (a parameter left out keeps its value where the column has one); return status 1 when there is no such title
UPDATE tblTrainingTitles SET contents = @contents, target = @target, approach = @approach, participants = @participants,
    participantCount = @participantCount, duration = @duration, durationMinutes = @durationMinutes, trainers = @trainers, test_id = @testId,
    department = @department, showInCurriculum = ifnull(@showInCurriculum, showInCurriculum), invitationMailTemplate_id = @invitationMailTemplate_id,
    onlyQualifiedTrainersAllowed = ifnull(@onlyQualifiedTrainersAllowed, onlyQualifiedTrainersAllowed), maxEventDurationDays = @maxEventDurationDays,
    protocolType_id = @protocolType_id, notificationMailAddresses = @notificationMailAddresses,
    isWaitingListAutomaticallyAdvanced = ifnull(@isWaitingListAutomaticallyAdvanced, isWaitingListAutomaticallyAdvanced),
    allowReservation = ifnull(@allowReservation, allowReservation), eventFeedback_id = @eventFeedback_id,
    eventFeedbackStartWeeks = @eventFeedbackStartWeeks, eventFeedbackRepeatWeeks = @eventFeedbackRepeatWeeks,
    eventFeedbackEndMonths = @eventFeedbackEndMonths, trainingType_id = ifnull(@trainingTypeId, trainingType_id),
    neededSeatsClosed = ifnull(@neededSeatsClosed, neededSeatsClosed), calendarColor = ifnull(@calendarColor, calendarColor),
    isArchived = ifnull(@isArchived, isArchived), endFeedbackReminderMonths = ifnull(@endFeedbackReminderMonths, endFeedbackReminderMonths),
    objective = @objective, changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
