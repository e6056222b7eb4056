-- sp_GetTraining @mandator_id, @training_id, @version, @user_id: an event that @mandator_id may use (its own, of a title shared with it, or any when its trainings are multi-mandator: setting Trainings.MultiMandator) (its item data of version @version, NULL: the current one) (the location also as veranstaltungsort, as the calendar mails read it) with its item data, its title's data, its seats (seatCount, bookedUserCount, waitingCount, ...), the event's status (trainingStatusCode) and, with user_id, that user's status (statusCode)
SELECT t.id, t.id AS training_id, t.mandator_id, t.trainingTitle_id, t.location, t.location AS veranstaltungsort, t.courseUnits, t.directory, t.file, t.startDate, t.endDate,
    t.latestBookingDate, t.latestCancellation, t.visibleUntil, t.notificationMailAddresses, t.expectationMandatory, t.showInAppointments,
    t.minParticipants, t.maxParticipants, t.maxWaitList, t.autoReleaseWeeks, t.isPublished, t.isHiddenFromLearners, t.isArchived,
    t.isCancelled, t.isClosed, t.isMicroTraining, t.organizer_id, t.organizer_id AS organizer, ifnull(t.inheritCreditPoints, 0) AS inheritCreditPoints,
    t.isVirtual, t.isMsTeams, t.isHybrid, t.bufferBefore, t.bufferAfter, t.roomSize, t.virtualSessionCode, t.activity_id, t.group_id,
    t.trainingLocation_id, t.autoInvitationWeeks, t.emailReminderHours, t.hintsForParticipants, t.organizationalInfo, t.participants,
    t.mainFocus_id, t.hasOvernightInformation, t.externalLink, t.externalLinkLabel, t.isWaitingListAutomaticallyAdvanced, t.durationMinutes,
    t.created, t.createdBy_user_id, t.changed, t.changedBy_user_id,
    i.title, i.titleForLearners, i.tag, i.description, i.educationTime, i.learningType_id, i.learningContent, i.trainerInfo, i.certificate_id,
    i.isVisibleInEducationCard, i.isPermissionRequired, ti.title AS trainingTitle, tt.workflow, tt.protocolType_id, tt.department, tt.test_id,
    tt.allowReservation, tt.calendarColor, tt.onlyQualifiedTrainersAllowed, tt.invitationMailTemplate_id, tt.eventFeedback_id,
    s.seatCount, s.bookedUserCount, s.bookedUserCount AS bookedAllMandatorsUserCount, s.waitingCount,
    0 AS releasedSeatCount, 0 AS overBookedUserCount, 0 AS globalSeatCount,
    CAST(0 AS bit) AS multiAssignment, CAST(0 AS bit) AS seatsReservedOnMandator,
    CAST(EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b WHERE b.training_id = t.id) AS bit) AS hasRoomBookings,
    CASE WHEN t.isClosed = 1 THEN 'S83_CLOSED' WHEN t.isCancelled = 1 THEN 'S65_TRAINING_CANCELLED'
        WHEN ifnull(t.endDate, t.startDate) < getdate() THEN 'S80_FINISHED'
        WHEN s.seatCount IS NOT NULL AND s.bookedUserCount >= s.seatCount AND ifnull(t.maxWaitList, 0) > s.waitingCount THEN 'S68_HAS_WAITLIST'
        WHEN s.seatCount IS NOT NULL AND s.bookedUserCount >= s.seatCount THEN 'S70_FULL'
        WHEN s.bookedUserCount > 0 THEN 'S40_HAS_BOOKINGS' ELSE 'S20_BOOKABLE' END AS trainingStatusCode,
    (SELECT u.statusCode FROM vUserTrainingLastStatus u WHERE u.training_id = t.id AND u.user_id = @user_id) AS statusCode
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
LEFT JOIN tblItems i ON i.id = t.id AND (i.version = @version OR (@version IS NULL AND i.isTempVersion = 0
    AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = t.id AND x.isTempVersion = 0))) LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
WHERE t.id = @training_id
    AND dbo.fn_IsTrainingOfMandator(@mandator_id, t.id) = 1;
