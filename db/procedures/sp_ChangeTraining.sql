-- sp_ChangeTraining @training_id, @mandator_id, @trainingTitle_id, @directory, @file, @minParticipants, @maxParticipants, @startDate, @endDate, @latestBookingDate, @latestCancellation, @visibleUntil, @notificationMailAddresses, @expectationMandatory, @ShowInAppointments, @location, @bufferBefore, @bufferAfter, @roomSize, @virtualSessionCode, @activity_id, @group_id, @trainingLocation_id, @maxWaitList, @autoReleaseWeeks, @isPublished, @isHiddenFromLearners, @isArchived, @isCancelled, @isClosed, @organizer, @current_user_id, @courseUnits, @inheritCreditPoints, @autoInvitationWeeks, @emailReminderHours, @hintsForParticipants, @organizationalInfo, @participants, @externalLink, @externalLinkLabel, @hasOvernightInformation, @isWaitingListAutomaticallyAdvanced, @durationMinutes, @mainFocus_id: changes a training event of the mandator @mandator_id (any when its trainings are multi-mandator: setting Trainings.MultiMandator; @current_user_id recorded as the changing user); return status 1 when there is no such event it may change
UPDATE tblTrainings SET trainingTitle_id = ifnull(@trainingTitle_id, trainingTitle_id), directory = @directory, file = @file,
    minParticipants = @minParticipants, maxParticipants = @maxParticipants, startDate = @startDate, endDate = @endDate,
    latestBookingDate = @latestBookingDate, latestCancellation = @latestCancellation, visibleUntil = @visibleUntil,
    notificationMailAddresses = @notificationMailAddresses, expectationMandatory = ifnull(@expectationMandatory, 0),
    showInAppointments = ifnull(@ShowInAppointments, 0), location = @location, bufferBefore = @bufferBefore, bufferAfter = @bufferAfter,
    roomSize = @roomSize, virtualSessionCode = @virtualSessionCode, activity_id = @activity_id, group_id = @group_id,
    trainingLocation_id = @trainingLocation_id, maxWaitList = @maxWaitList, autoReleaseWeeks = @autoReleaseWeeks,
    isPublished = ifnull(@isPublished, 0), isHiddenFromLearners = ifnull(@isHiddenFromLearners, 0), isArchived = ifnull(@isArchived, 0),
    isCancelled = ifnull(@isCancelled, 0), isClosed = ifnull(@isClosed, 0), organizer_id = @organizer, courseUnits = @courseUnits,
    inheritCreditPoints = @inheritCreditPoints, autoInvitationWeeks = @autoInvitationWeeks, emailReminderHours = @emailReminderHours,
    hintsForParticipants = @hintsForParticipants, organizationalInfo = @organizationalInfo, participants = @participants,
    externalLink = @externalLink, externalLinkLabel = @externalLinkLabel, hasOvernightInformation = ifnull(@hasOvernightInformation, hasOvernightInformation),
    isWaitingListAutomaticallyAdvanced = ifnull(@isWaitingListAutomaticallyAdvanced, 0), durationMinutes = @durationMinutes,
    mainFocus_id = ifnull(@mainFocus_id, mainFocus_id), changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @training_id AND (mandator_id = @mandator_id OR dbo.fn_IsTrainingsMultiMandator(@mandator_id) = 1);
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
UPDATE tblTrainingLocationRoomBookings SET startDate = @startDate, endDate = @endDate WHERE training_id = @training_id
    AND EXISTS (SELECT 1 FROM tblTrainings t WHERE t.id = @training_id AND (t.mandator_id = @mandator_id OR dbo.fn_IsTrainingsMultiMandator(@mandator_id) = 1));
