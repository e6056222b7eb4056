-- sp_GetTrainingEventsFast @mandator_id, @multiMandator, @useSimpleAuthorization, @id, @current_user_id, @workflow, @year, @module_id, @trainingType_id, @trainingTitle_id, @state, @trainer_id, @filter, @tagFilter, @locationFilter, @organizer_id, @department, @onlyWithFreeSeats, @onlyWithMandatorSeats, @onlyWithReservedSeats, @onlyWithReleasedSeats, @onlyPublished, @onlyArchived, @onlyArchivedTitles, @onlyMicroTrainings, @sortOrder, @onlyVirtualTrainings, @recordsPerPage, @startDate, @endDate, @trainingLocation_id, @cursorPos, @anonymisedUserName, @restrictToTrainedEvents, @onlyMSTeamsTrainings, @onlyHybridTrainings, @recordsInDatabase OUTPUT: a page of the training events of the admin tool's event list, those sp_FilterTrainingEvents finds (@startDate/@endDate: starting in the period), recordsInDatabase: their number.
-- Each row with: trainingType_id (the title's workflow), statusCodeFormatted (the counts of booked, invited, waiting and participated users, each as "TT_<count name><n>TT_END", after "S65_TRAINING_CANCELLED " for a cancelled event),
-- seatsCount (maxParticipants when no organisation unit has seats, else 0), ouParticipants (the seats of the units of @mandator_id, -1: none), parentOuParticipants (the seats of all units, -1: none), canReleaseSeats (units have seats),
-- releasedSeatCount, trainerNames (comma-separated, @anonymisedUserName for a deleted user). sortOrder (BOTraining.SortSpec, odd: descending): title for learners, start or end date, status, creator, created, type, trainers, mandator,
-- seats, released seats, location, workflow, published, title, tag, training location, organizer; then by start date.
EXEC sp_FilterTrainingEvents @mandator_id = @mandator_id, @multiMandator = @multiMandator, @current_user_id = @current_user_id, @useSimpleAuthorization = @useSimpleAuthorization, @restrictToTrainedEvents = @restrictToTrainedEvents, @id = @id, @workflow = @workflow, @year = @year, @module_id = @module_id, @trainingType_id = @trainingType_id, @trainingTitle_id = @trainingTitle_id, @state = @state, @trainer_id = @trainer_id, @filter = @filter, @tagFilter = @tagFilter, @locationFilter = @locationFilter, @organizer_id = @organizer_id, @department = @department, @onlyWithFreeSeats = @onlyWithFreeSeats, @onlyWithMandatorSeats = @onlyWithMandatorSeats, @onlyWithReservedSeats = @onlyWithReservedSeats, @onlyWithReleasedSeats = @onlyWithReleasedSeats, @onlyPublished = @onlyPublished, @onlyArchived = @onlyArchived, @onlyArchivedTitles = @onlyArchivedTitles, @onlyMicroTrainings = @onlyMicroTrainings, @onlyVirtualTrainings = @onlyVirtualTrainings, @onlyMSTeamsTrainings = @onlyMSTeamsTrainings, @onlyHybridTrainings = @onlyHybridTrainings, @trainingLocation_id = @trainingLocation_id, @fromDate = @startDate, @untilDate = @endDate

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingEventsByFilter;

SELECT t.id, t.id AS training_id, t.mandator_id, m.name AS mandatorName, t.trainingTitle_id, i.title, CAST(ifnull(i.titleForLearners, i.title) AS nvarchar) AS titleForLearners, i.tag,
    ti.title AS trainingTitle, tt.workflow, tt.workflow AS trainingType_id, t.location, t.trainingLocation_id, l.title AS trainingLocation, t.organizer_id,
    t.startDate, t.endDate, t.latestBookingDate, t.minParticipants, t.maxParticipants, t.maxWaitList, t.isPublished, t.isArchived, t.isCancelled, t.isClosed,
    t.isMicroTraining, t.isVirtual, t.isMsTeams, t.isHybrid, i.created, cu.descUserCn AS createdBy,
    s.seatCount, s.bookedUserCount, s.waitingCount,
    CAST(CASE WHEN t.isCancelled = 1 THEN 'S65_TRAINING_CANCELLED ' ELSE '' END
        || 'TT_BOOKED' || (SELECT COUNT(*) FROM vUserTrainingLastStatus u WHERE u.training_id = t.id AND u.statusCode = 'S30_BOOKED') || 'TT_END/'
        || 'TT_INVITED' || (SELECT COUNT(*) FROM vUserTrainingLastStatus u WHERE u.training_id = t.id AND u.statusCode IN ('S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) || 'TT_END/'
        || 'TT_WAITING' || s.waitingCount || 'TT_END/'
        || 'TT_PARTICIPATED' || (SELECT COUNT(*) FROM vUserTrainingLastStatus u WHERE u.training_id = t.id
            AND u.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')) || 'TT_END' AS nvarchar) AS statusCodeFormatted,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id) THEN 0 ELSE ifnull(t.maxParticipants, 0) END AS int) AS seatsCount,
    CAST(ifnull((SELECT SUM(o.seatCount) FROM tblTrainingsOrgUnitSeats o JOIN tblOrganisationUnits ou ON ou.id = o.organisationUnit_id
        WHERE o.training_id = t.id AND ou.mandator_id = @mandator_id), -1) AS int) AS ouParticipants,
    CAST(ifnull((SELECT SUM(o.seatCount) FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id), -1) AS int) AS parentOuParticipants,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id) THEN 1 ELSE 0 END AS bit) AS canReleaseSeats,
    CAST(ifnull((SELECT SUM(o.releasedSeatCount) FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id), 0) AS int) AS releasedSeatCount,
    CAST((SELECT group_concat(CASE WHEN tr.user_id IS NOT NULL AND tu.intUserCn IS NULL THEN @anonymisedUserName
                              ELSE trim(ifnull(tu.firstname, tr.firstName) || ' ' || ifnull(tu.lastname, tr.lastName)) END, ',')
        FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id LEFT JOIN v_Users tu ON tu.intUserCn = tr.user_id
        WHERE x.training_id = t.id) AS nvarchar) AS trainerNames
FROM temp.trainingEventsByFilter f JOIN tblTrainings t ON t.id = f.id JOIN vTrainingSeats s ON s.training_id = t.id
JOIN tableMandators m ON m.id = t.mandator_id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id LEFT JOIN tblTrainingLocations l ON l.id = t.trainingLocation_id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id LEFT JOIN tableUsers cu ON cu.intUserCn = i.createdBy_user_id
ORDER BY CASE WHEN ifnull(@sortOrder, 2) % 2 = 0 THEN CASE ifnull(@sortOrder, 2) / 2 WHEN 0 THEN ifnull(i.titleForLearners, i.title) WHEN 1 THEN t.startDate WHEN 2 THEN t.endDate WHEN 3 THEN statusCodeFormatted
        WHEN 4 THEN cu.descUserCn WHEN 5 THEN i.created WHEN 6 THEN tt.workflow WHEN 7 THEN trainerNames WHEN 8 THEN m.name WHEN 9 THEN s.seatCount
        WHEN 10 THEN releasedSeatCount WHEN 11 THEN t.location WHEN 12 THEN tt.workflow WHEN 13 THEN t.isPublished WHEN 14 THEN i.title WHEN 15 THEN i.tag
        WHEN 16 THEN l.title WHEN 17 THEN t.organizer_id END END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN CASE @sortOrder / 2 WHEN 0 THEN ifnull(i.titleForLearners, i.title) WHEN 1 THEN t.startDate WHEN 2 THEN t.endDate WHEN 3 THEN statusCodeFormatted
        WHEN 4 THEN cu.descUserCn WHEN 5 THEN i.created WHEN 6 THEN tt.workflow WHEN 7 THEN trainerNames WHEN 8 THEN m.name WHEN 9 THEN s.seatCount
        WHEN 10 THEN releasedSeatCount WHEN 11 THEN t.location WHEN 12 THEN tt.workflow WHEN 13 THEN t.isPublished WHEN 14 THEN i.title WHEN 15 THEN i.tag
        WHEN 16 THEN l.title WHEN 17 THEN t.organizer_id END END DESC,
    t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingEventsByFilter;
