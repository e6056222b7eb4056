-- sp_GetTrainingEvents @mandator_id, @multiMandator, @current_user_id, @workflow, @year, @module_id, @trainingType_id, @trainingTitle_id, @state, @trainer_id, @filter, @tagFilter, @locationFilter, @organizer_id, @department, @targetGroup_id, @onlyWithFreeSeats, @onlyWithMandatorSeats, @onlyWithReservedSeats, @onlyWithReleasedSeats, @onlyWithUsers, @onlyWithTest, @onlyWithUserFeedback, @fromDate, @untilDate, @onlyPublished, @onlyArchived, @onlyArchivedTitles, @onlyMicroTrainings, @sortOrder, @onlyVirtualTrainings, @onlyMSTeamsTrainings, @onlyHybridTrainings, @recordsPerPage, @trainingLocation_id, @cursorPos, @anonymisedUserName: a page of the training events matching the filters (each row with TotalCount, the number of all matches), by title for learners (sortOrder 0, 1) or start date (others; odd: descending).
-- Only events @current_user_id may see (he owns the item, its global right is read or write, or an organisation unit of his has a right on it); @module_id: events
-- in the module (the event or its title); @targetGroup_id: events with a user of the target group; onlyWithMandatorSeats: with seats for organisation units of
-- @mandator_id; onlyWithReservedSeats: with seats reserved for organisation units; onlyWithReleasedSeats: with released seats; onlyWithTest: the title has a test;
-- onlyWithUserFeedback: a participant finished his feedback. trainerNames: the trainers' names (comma-separated), @anonymisedUserName for a deleted user's.
-- The matching events are those sp_FilterTrainingEvents finds.
EXEC sp_FilterTrainingEvents @mandator_id = @mandator_id, @multiMandator = @multiMandator, @current_user_id = @current_user_id, @workflow = @workflow, @year = @year, @module_id = @module_id, @trainingType_id = @trainingType_id, @trainingTitle_id = @trainingTitle_id, @state = @state, @trainer_id = @trainer_id, @filter = @filter, @tagFilter = @tagFilter, @locationFilter = @locationFilter, @organizer_id = @organizer_id, @department = @department, @targetGroup_id = @targetGroup_id, @onlyWithFreeSeats = @onlyWithFreeSeats, @onlyWithMandatorSeats = @onlyWithMandatorSeats, @onlyWithReservedSeats = @onlyWithReservedSeats, @onlyWithReleasedSeats = @onlyWithReleasedSeats, @onlyWithUsers = @onlyWithUsers, @onlyWithTest = @onlyWithTest, @onlyWithUserFeedback = @onlyWithUserFeedback, @fromDate = @fromDate, @untilDate = @untilDate, @onlyPublished = @onlyPublished, @onlyArchived = @onlyArchived, @onlyArchivedTitles = @onlyArchivedTitles, @onlyMicroTrainings = @onlyMicroTrainings, @onlyVirtualTrainings = @onlyVirtualTrainings, @onlyMSTeamsTrainings = @onlyMSTeamsTrainings, @onlyHybridTrainings = @onlyHybridTrainings, @trainingLocation_id = @trainingLocation_id

SELECT t.id, t.id AS training_id, t.mandator_id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, ti.title AS trainingTitle,
    t.location, t.startDate, t.endDate, t.latestBookingDate, t.maxParticipants, t.maxWaitList, t.isPublished, t.isArchived,
    t.isCancelled, t.isClosed, t.isMicroTraining, t.isVirtual, t.isMsTeams, t.isHybrid, t.organizer_id, t.trainingLocation_id,
    s.seatCount, s.bookedUserCount, s.waitingCount,
    (SELECT group_concat(CASE WHEN tr.user_id IS NOT NULL AND tu.intUserCn IS NULL THEN @anonymisedUserName
                              ELSE trim(ifnull(tu.firstname, tr.firstName) || ' ' || ifnull(tu.lastname, tr.lastName)) END, ',')
        FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id LEFT JOIN v_Users tu ON tu.intUserCn = tr.user_id
        WHERE x.training_id = t.id) AS trainerNames,
    COUNT(*) OVER () AS TotalCount
FROM temp.trainingEventsByFilter f JOIN tblTrainings t ON t.id = f.id JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
ORDER BY CASE WHEN @sortOrder = 0 THEN ifnull(i.titleForLearners, i.title) END ASC, CASE WHEN @sortOrder = 1 THEN ifnull(i.titleForLearners, i.title) END DESC,
    CASE WHEN ifnull(@sortOrder, 2) % 2 = 0 THEN t.startDate END ASC, CASE WHEN @sortOrder % 2 = 1 THEN t.startDate END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingEventsByFilter;
