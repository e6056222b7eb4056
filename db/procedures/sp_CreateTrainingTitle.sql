-- sp_CreateTrainingTitle @mandatorId, @workflow, @contents, @target, @approach, @participants, @participantCount, @duration, @durationMinutes, @trainers, @testId, @department, @showInCurriculum, @invitationMailTemplate_id, @onlyQualifiedTrainersAllowed, @maxEventDurationDays, @protocolType_id, @notificationMailAddresses, @isWaitingListAutomaticallyAdvanced, @allowReservation, @eventFeedback_id, @eventFeedbackStartWeeks, @eventFeedbackRepeatWeeks, @eventFeedbackEndMonths, @trainingTypeId, @calendarColor, @current_user_id, @isArchived, @endFeedbackReminderMonths, @objective: creates a training title and returns its id (the caller saves its item part)
SELECT newid() AS [@newId];
INSERT INTO tblTrainingTitles (id, mandator_id, workflow, contents, target, approach, participants, participantCount, duration,
    durationMinutes, trainers, test_id, department, showInCurriculum, invitationMailTemplate_id, onlyQualifiedTrainersAllowed,
    maxEventDurationDays, protocolType_id, notificationMailAddresses, isWaitingListAutomaticallyAdvanced, allowReservation,
    eventFeedback_id, eventFeedbackStartWeeks, eventFeedbackRepeatWeeks, eventFeedbackEndMonths, trainingType_id, calendarColor,
    isArchived, endFeedbackReminderMonths, objective, created, createdBy_user_id)
VALUES (@newId, @mandatorId, @workflow, @contents, @target, @approach, @participants, @participantCount, @duration,
    @durationMinutes, @trainers, @testId, @department, ifnull(@showInCurriculum, 0), @invitationMailTemplate_id, ifnull(@onlyQualifiedTrainersAllowed, 0),
    @maxEventDurationDays, @protocolType_id, @notificationMailAddresses, ifnull(@isWaitingListAutomaticallyAdvanced, 0), ifnull(@allowReservation, 0),
    @eventFeedback_id, @eventFeedbackStartWeeks, @eventFeedbackRepeatWeeks, @eventFeedbackEndMonths, @trainingTypeId, @calendarColor,
    ifnull(@isArchived, 0), @endFeedbackReminderMonths, @objective, getdate(), @current_user_id);
INSERT INTO tblTrainingTitlesMandators (trainingTitle_id, mandator_id) VALUES (@newId, @mandatorId);
SELECT id FROM tblTrainingTitles WHERE id = @newId;
