-- sp_CopyTrainingEvent @training_id, @current_user_id, @template4Title, @template4TitleForLearners, @template4tag, @defaultGlobalRight, @defaultOrgUnitsRight, @dest_training_id OUTPUT: copies an event (item row with the new title, tag and global right; event data; trainers, hotels, media, contact persons, agenda; the organisation units' rights, defaultOrgUnitsRight where one is 0) as a new event without participants and room bookings; dest_training_id stays NULL when there is no such event
SELECT newid() AS [@dest_training_id] FROM tblTrainings WHERE id = @training_id;
INSERT INTO tblItems (id, version, mainVersion, mandator_id, itemType_id, isExternal, language_id, learningType_id,
    learningContent, certificate_id, isAvailableForLearners, isVisibleInEducationCard, title, titleForLearners, tag, tag2, description,
    educationTime, canRescore, canRescoreAfterExpiration, owner_id, rightGlobal, isReadonly, trainerInfo, isRateable, showRatingFromOthers,
    isAvailableForEduCatalog, isRestrictedByTargetGroup, costs, cancellationPolicy, requirements, contact_id, isPermissionRequired,
    maximumParticipants, certificationType, created, createdBy_user_id, versionCreated, versionCreatedBy_user_id)
SELECT @dest_training_id, 1, 1, i.mandator_id, i.itemType_id, i.isExternal, i.language_id, i.learningType_id,
    i.learningContent, i.certificate_id, i.isAvailableForLearners, i.isVisibleInEducationCard, @template4Title, @template4TitleForLearners,
    @template4tag, i.tag2, i.description, i.educationTime, i.canRescore, i.canRescoreAfterExpiration, @current_user_id,
    ifnull(@defaultGlobalRight, i.rightGlobal), i.isReadonly, i.trainerInfo, i.isRateable, i.showRatingFromOthers,
    i.isAvailableForEduCatalog, i.isRestrictedByTargetGroup, i.costs, i.cancellationPolicy, i.requirements, i.contact_id, i.isPermissionRequired,
    i.maximumParticipants, i.certificationType, getdate(), @current_user_id, getdate(), @current_user_id
FROM vItemsCurrent i WHERE i.id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblTrainings (id, mandator_id, trainingTitle_id, location, courseUnits, directory, file, startDate, endDate, latestBookingDate,
    latestCancellation, visibleUntil, notificationMailAddresses, expectationMandatory, showInAppointments, minParticipants, maxParticipants,
    maxWaitList, autoReleaseWeeks, isPublished, isHiddenFromLearners, isArchived, isCancelled, isClosed, isMicroTraining, organizer_id,
    inheritCreditPoints, isVirtual, isMsTeams, isHybrid, bufferBefore, bufferAfter, roomSize, activity_id, group_id, trainingLocation_id,
    autoInvitationWeeks, emailReminderHours, hintsForParticipants, organizationalInfo, participants, mainFocus_id, hasOvernightInformation,
    externalLinkLabel, isWaitingListAutomaticallyAdvanced, durationMinutes, created, createdBy_user_id)
SELECT @dest_training_id, mandator_id, trainingTitle_id, location, courseUnits, directory, file, startDate, endDate, latestBookingDate,
    latestCancellation, visibleUntil, notificationMailAddresses, expectationMandatory, showInAppointments, minParticipants, maxParticipants,
    maxWaitList, autoReleaseWeeks, 0, isHiddenFromLearners, 0, 0, 0, isMicroTraining, organizer_id,
    inheritCreditPoints, isVirtual, isMsTeams, isHybrid, bufferBefore, bufferAfter, roomSize, activity_id, group_id, trainingLocation_id,
    autoInvitationWeeks, emailReminderHours, hintsForParticipants, organizationalInfo, participants, mainFocus_id, hasOvernightInformation,
    externalLinkLabel, isWaitingListAutomaticallyAdvanced, durationMinutes, getdate(), @current_user_id
FROM tblTrainings WHERE id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblTrainingsTrainers (training_id, trainer_id, sortOrder) SELECT @dest_training_id, trainer_id, sortOrder FROM tblTrainingsTrainers WHERE training_id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblTrainingsHotels (training_id, hotel_id, sortOrder) SELECT @dest_training_id, hotel_id, sortOrder FROM tblTrainingsHotels WHERE training_id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblItemsMedia (item_id, media_id, quantity) SELECT @dest_training_id, media_id, quantity FROM tblItemsMedia WHERE item_id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblTrainingsContactPersons (training_id, user_id) SELECT @dest_training_id, user_id FROM tblTrainingsContactPersons WHERE training_id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblTrainingsOrgUnitSeats (training_id, organisationUnit_id, seatCount) SELECT @dest_training_id, organisationUnit_id, seatCount FROM tblTrainingsOrgUnitSeats WHERE training_id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblItemsOUPermissions (item_id, organisationUnit_id, permission, version)
SELECT @dest_training_id, organisationUnit_id, CASE WHEN permission = 0 THEN ifnull(@defaultOrgUnitsRight, 0) ELSE permission END, 1
FROM tblItemsOUPermissions WHERE item_id = @training_id AND @dest_training_id IS NOT NULL
    AND version = (SELECT MAX(version) FROM tblItemsOUPermissions WHERE item_id = @training_id);
INSERT INTO tblTrainingAgendaDays (id, training_id, active, startTime, orderId, changed, changedBy_user_id)
SELECT newid(), @dest_training_id, active, startTime, orderId, getdate(), @current_user_id
FROM tblTrainingAgendaDays WHERE training_id = @training_id AND @dest_training_id IS NOT NULL;
INSERT INTO tblTrainingAgendaDayEntries (id, agendaDay_id, orderId, duration, type, topic_id, topic, content_id, content, target, method_codeKey,
    competence, media, isScoreable, changed, changedBy_user_id)
SELECT newid(), nd.id, e.orderId, e.duration, e.type, e.topic_id, e.topic, e.content_id, e.content, e.target, e.method_codeKey,
    e.competence, e.media, e.isScoreable, getdate(), @current_user_id
FROM tblTrainingAgendaDayEntries e JOIN tblTrainingAgendaDays od ON od.id = e.agendaDay_id
JOIN tblTrainingAgendaDays nd ON nd.training_id = @dest_training_id AND nd.orderId = od.orderId
WHERE od.training_id = @training_id AND @dest_training_id IS NOT NULL;
