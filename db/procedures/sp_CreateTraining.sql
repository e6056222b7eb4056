-- sp_CreateTraining @mandator_id, @trainingTitle_id, @directory, @file, @minParticipants, @startDate, @endDate, @latestBookingDate, @latestCancellation, @visibleUntil, @notificationMailAddresses, @expectationMandatory, @ShowInAppointments, @location, @bufferBefore, @bufferAfter, @roomSize, @virtualSessionCode, @activity_id, @group_id, @trainingLocation_id, @isVirtual, @maxWaitList, @autoReleaseWeeks, @isPublished, @isHiddenFromLearners, @isArchived, @isCancelled, @isClosed, @isMicroTraining, @organizer, @current_user_id, @courseUnits, @inheritCreditPoints, @autoInvitationWeeks, @emailReminderHours, @hintsForParticipants, @organizationalInfo, @participants, @externalLink, @externalLinkLabel, @hasOvernightInformation, @isWaitingListAutomaticallyAdvanced, @isMSTeams, @isHybrid, @durationMinutes, @mainFocus_id: creates a training event of a title and returns its id as training_id (the caller saves its item part)
SELECT newid() AS [@newId];
INSERT INTO tblTrainings (id, mandator_id, trainingTitle_id, directory, file, minParticipants, startDate, endDate, latestBookingDate,
    latestCancellation, visibleUntil, notificationMailAddresses, expectationMandatory, showInAppointments, location, bufferBefore,
    bufferAfter, roomSize, virtualSessionCode, activity_id, group_id, trainingLocation_id, isVirtual, maxWaitList, autoReleaseWeeks,
    isPublished, isHiddenFromLearners, isArchived, isCancelled, isClosed, isMicroTraining, organizer_id, courseUnits,
    inheritCreditPoints, autoInvitationWeeks, emailReminderHours, hintsForParticipants, organizationalInfo, participants,
    externalLink, externalLinkLabel, hasOvernightInformation, isWaitingListAutomaticallyAdvanced, isMsTeams, isHybrid,
    durationMinutes, mainFocus_id, created, createdBy_user_id)
VALUES (@newId, @mandator_id, @trainingTitle_id, @directory, @file, @minParticipants, @startDate, @endDate, @latestBookingDate,
    @latestCancellation, @visibleUntil, @notificationMailAddresses, ifnull(@expectationMandatory, 0), ifnull(@ShowInAppointments, 0), @location, @bufferBefore,
    @bufferAfter, @roomSize, @virtualSessionCode, @activity_id, @group_id, @trainingLocation_id, ifnull(@isVirtual, 0), @maxWaitList, @autoReleaseWeeks,
    ifnull(@isPublished, 0), ifnull(@isHiddenFromLearners, 0), ifnull(@isArchived, 0), ifnull(@isCancelled, 0), ifnull(@isClosed, 0), ifnull(@isMicroTraining, 0), @organizer, @courseUnits,
    @inheritCreditPoints, @autoInvitationWeeks, @emailReminderHours, @hintsForParticipants, @organizationalInfo, @participants,
    @externalLink, @externalLinkLabel, ifnull(@hasOvernightInformation, 0), ifnull(@isWaitingListAutomaticallyAdvanced, 0), ifnull(@isMSTeams, 0), ifnull(@isHybrid, 0),
    @durationMinutes, @mainFocus_id, getdate(), @current_user_id);
SELECT id AS training_id FROM tblTrainings WHERE id = @newId;
