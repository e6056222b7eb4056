-- sp_GetTrainingEvents @mandator_id, @multiMandator, @current_user_id, @workflow, @year, @module_id, @trainingType_id, @trainingTitle_id, @state, @trainer_id, @filter, @tagFilter, @locationFilter, @organizer_id, @department, @targetGroup_id, @onlyWithFreeSeats, @onlyWithMandatorSeats, @onlyWithReservedSeats, @onlyWithReleasedSeats, @onlyWithUsers, @onlyWithTest, @onlyWithUserFeedback, @fromDate, @untilDate, @onlyPublished, @onlyArchived, @onlyArchivedTitles, @onlyMicroTrainings, @sortOrder, @onlyVirtualTrainings, @onlyMSTeamsTrainings, @onlyHybridTrainings, @recordsPerPage, @trainingLocation_id, @cursorPos, @anonymisedUserName: a page of the training events matching the filters (each row with TotalCount, the number of all matches), by title for learners (sortOrder 0, 1) or start date (others; odd: descending).
-- Only events @current_user_id may see (he owns the item, its global right is read or write, or an organisation unit of his has a right on it); @module_id: events
-- in the module (the event or its title); @targetGroup_id: events with a user of the target group; onlyWithMandatorSeats: with seats for organisation units of
-- @mandator_id; onlyWithReservedSeats: with seats reserved for organisation units; onlyWithReleasedSeats: with released seats; onlyWithTest: the title has a test;
-- onlyWithUserFeedback: a participant finished his feedback. trainerNames: the trainers' names (comma-separated), @anonymisedUserName for a deleted user's.
SELECT t.id, t.id AS training_id, t.mandator_id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, ti.title AS trainingTitle,
    t.location, t.startDate, t.endDate, t.latestBookingDate, t.maxParticipants, t.maxWaitList, t.isPublished, t.isArchived,
    t.isCancelled, t.isClosed, t.isMicroTraining, t.isVirtual, t.isMsTeams, t.isHybrid, t.organizer_id, t.trainingLocation_id,
    s.seatCount, s.bookedUserCount, s.waitingCount,
    (SELECT group_concat(CASE WHEN tr.user_id IS NOT NULL AND tu.intUserCn IS NULL THEN @anonymisedUserName
                              ELSE trim(ifnull(tu.firstname, tr.firstName) || ' ' || ifnull(tu.lastname, tr.lastName)) END, ',')
        FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id LEFT JOIN v_Users tu ON tu.intUserCn = tr.user_id
        WHERE x.training_id = t.id) AS trainerNames,
    COUNT(*) OVER () AS TotalCount
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
WHERE (@mandator_id IS NULL OR t.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1)
    AND (@workflow IS NULL OR tt.workflow = @workflow)
    AND (@year IS NULL OR CAST(strftime('%Y', t.startDate) AS int) = @year)
    AND (@trainingType_id IS NULL OR tt.trainingType_id = @trainingType_id)
    AND (@trainingTitle_id IS NULL OR t.trainingTitle_id = @trainingTitle_id)
    AND (@trainer_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsTrainers tr WHERE tr.training_id = t.id AND tr.trainer_id = @trainer_id))
    AND (@filter IS NULL OR i.title LIKE '%' || @filter || '%' OR ti.title LIKE '%' || @filter || '%')
    AND (@tagFilter IS NULL OR i.tag LIKE '%' || @tagFilter || '%')
    AND (@locationFilter IS NULL OR t.location LIKE '%' || @locationFilter || '%')
    AND (@organizer_id IS NULL OR t.organizer_id = @organizer_id)
    AND (@department IS NULL OR tt.department = @department)
    AND (ifnull(@onlyWithFreeSeats, 0) = 0 OR s.seatCount IS NULL OR s.bookedUserCount < s.seatCount)
    AND (ifnull(@onlyWithUsers, 0) = 0 OR EXISTS (SELECT 1 FROM tblUserTrainingStatus u WHERE u.training_id = t.id))
    AND (@state IS NULL OR EXISTS (SELECT 1 FROM vUserTrainingLastStatus u WHERE u.training_id = t.id AND u.statusCode = @state))
    AND (@fromDate IS NULL OR t.startDate >= @fromDate)
    AND (@untilDate IS NULL OR t.startDate <= @untilDate)
    AND (@onlyPublished IS NULL OR t.isPublished = @onlyPublished)
    AND (@onlyArchived IS NULL OR t.isArchived = @onlyArchived)
    AND (@onlyArchivedTitles IS NULL OR tt.isArchived = @onlyArchivedTitles)
    AND (@onlyMicroTrainings IS NULL OR t.isMicroTraining = @onlyMicroTrainings)
    AND (@onlyVirtualTrainings IS NULL OR t.isVirtual = @onlyVirtualTrainings)
    AND (@onlyMSTeamsTrainings IS NULL OR t.isMsTeams = @onlyMSTeamsTrainings)
    AND (@onlyHybridTrainings IS NULL OR t.isHybrid = @onlyHybridTrainings)
    AND (@trainingLocation_id IS NULL OR t.trainingLocation_id = @trainingLocation_id)
    AND (@current_user_id IS NULL OR i.owner_id = @current_user_id OR i.rightGlobal > 0
        OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                   WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @current_user_id))
    AND (@module_id IS NULL OR EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND mi.item_id IN (t.id, t.trainingTitle_id)))
    AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUserTrainingStatus u JOIN tblUsersTargetGroups ut ON ut.UserCn = u.user_id
                                            WHERE u.training_id = t.id AND ut.targetGroup_id = @targetGroup_id))
    AND (ifnull(@onlyWithMandatorSeats, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o JOIN tblOrganisationUnits ou ON ou.id = o.organisationUnit_id
                                                          WHERE o.training_id = t.id AND o.seatCount > 0 AND ou.mandator_id = @mandator_id))
    AND (ifnull(@onlyWithReservedSeats, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id AND o.seatCount > 0))
    AND (ifnull(@onlyWithReleasedSeats, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id AND o.releasedSeatCount > 0))
    AND (ifnull(@onlyWithTest, 0) = 0 OR tt.test_id IS NOT NULL)
    AND (ifnull(@onlyWithUserFeedback, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingFeedback f WHERE f.training_id = t.id AND f.finished IS NOT NULL))
ORDER BY CASE WHEN @sortOrder = 0 THEN ifnull(i.titleForLearners, i.title) END ASC, CASE WHEN @sortOrder = 1 THEN ifnull(i.titleForLearners, i.title) END DESC,
    CASE WHEN ifnull(@sortOrder, 2) % 2 = 0 THEN t.startDate END ASC, CASE WHEN @sortOrder % 2 = 1 THEN t.startDate END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
