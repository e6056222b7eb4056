-- sp_FilterTrainingEvents @mandator_id, @multiMandator, @current_user_id, @useSimpleAuthorization, @restrictToTrainedEvents, @id, @workflow, @year, @module_id, @trainingType_id, @trainingTitle_id, @state, @trainer_id, @filter, @tagFilter, @locationFilter, @organizer_id, @department, @targetGroup_id, @onlyWithFreeSeats, @onlyWithMandatorSeats, @onlyWithReservedSeats, @onlyWithReleasedSeats, @onlyWithUsers, @onlyWithTest, @onlyWithUserFeedback, @onlyWithParticipatedUsers, @fromDate, @untilDate, @onlyPublished, @onlyArchived, @onlyArchivedTitles, @onlyClosed, @onlyMicroTrainings, @onlyVirtualTrainings, @onlyMSTeamsTrainings, @onlyHybridTrainings, @trainingLocation_id, @orgUnitIds, @childManagersOnly, @targetGroupIds, @isAuthorizedForAllTgsContent:
-- (for the event lists sp_GetTrainingEvents, sp_GetTrainingEventsFast, sp_GetTrainingEventsSimple) puts the ids of the events matching the filters into temp.trainingEventsByFilter. Only events @current_user_id may see (he owns the item, its global right
-- is read or write, or, unless @useSimpleAuthorization, an organisation unit of his has a right on it); @restrictToTrainedEvents: only events he trains; @id: only that event; @module_id: events in the module (the event or its title);
-- @targetGroup_id: events with a user of the target group; onlyWithMandatorSeats: with seats for organisation units of @mandator_id; onlyWithReservedSeats: with seats reserved for organisation units; onlyWithReleasedSeats: with released
-- seats; onlyWithTest: the title has a test; onlyWithUserFeedback: a participant finished his feedback; onlyWithParticipatedUsers: a user took part; @orgUnitIds (typeGuidList): with a user of the units (with @childManagersOnly only those
-- assigned to them directly, else also those of the units below); @targetGroupIds (typeIntList): with a user of the target groups (of them only those @current_user_id owns or manages unless @isAuthorizedForAllTgsContent).
DROP TABLE IF EXISTS temp.trainingEventsByFilter;
CREATE TEMP TABLE trainingEventsByFilter AS
SELECT t.id
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
WHERE (@mandator_id IS NULL OR t.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1)
    AND (@id IS NULL OR t.id = @id)
    AND (@workflow IS NULL OR tt.workflow = @workflow)
    AND (@year IS NULL OR CAST(strftime('%Y', t.startDate) AS int) = @year)
    AND (@trainingType_id IS NULL OR tt.trainingType_id = @trainingType_id)
    AND (@trainingTitle_id IS NULL OR t.trainingTitle_id = @trainingTitle_id)
    AND (@trainer_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsTrainers tr WHERE tr.training_id = t.id AND tr.trainer_id = @trainer_id))
    AND (ifnull(@restrictToTrainedEvents, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id
        WHERE x.training_id = t.id AND tr.user_id = @current_user_id AND tr.isDeleted = 0))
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
    AND (@onlyClosed IS NULL OR t.isClosed = @onlyClosed)
    AND (@onlyMicroTrainings IS NULL OR t.isMicroTraining = @onlyMicroTrainings)
    AND (@onlyVirtualTrainings IS NULL OR t.isVirtual = @onlyVirtualTrainings)
    AND (@onlyMSTeamsTrainings IS NULL OR t.isMsTeams = @onlyMSTeamsTrainings)
    AND (@onlyHybridTrainings IS NULL OR t.isHybrid = @onlyHybridTrainings)
    AND (@trainingLocation_id IS NULL OR t.trainingLocation_id = @trainingLocation_id)
    AND (@current_user_id IS NULL OR i.owner_id = @current_user_id OR i.rightGlobal > 0
        OR (ifnull(@useSimpleAuthorization, 0) = 0 AND EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                   WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @current_user_id)))
    AND (@module_id IS NULL OR EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND mi.item_id IN (t.id, t.trainingTitle_id)))
    AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUserTrainingStatus u JOIN tblUsersTargetGroups ut ON ut.UserCn = u.user_id
                                            WHERE u.training_id = t.id AND ut.targetGroup_id = @targetGroup_id))
    AND (ifnull(@onlyWithMandatorSeats, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o JOIN tblOrganisationUnits ou ON ou.id = o.organisationUnit_id
                                                          WHERE o.training_id = t.id AND o.seatCount > 0 AND ou.mandator_id = @mandator_id))
    AND (ifnull(@onlyWithReservedSeats, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id AND o.seatCount > 0))
    AND (ifnull(@onlyWithReleasedSeats, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id AND o.releasedSeatCount > 0))
    AND (ifnull(@onlyWithTest, 0) = 0 OR tt.test_id IS NOT NULL)
    AND (ifnull(@onlyWithUserFeedback, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingFeedback f WHERE f.training_id = t.id AND f.finished IS NOT NULL))
    AND (ifnull(@onlyWithParticipatedUsers, 0) = 0 OR EXISTS (SELECT 1 FROM vUserTrainingLastStatus u WHERE u.training_id = t.id
        AND u.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')))
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUserTrainingStatus u JOIN tblUsersOrganisationUnits uo ON uo.user_id = u.user_id
        WHERE u.training_id = t.id AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
            UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUserTrainingStatus u JOIN tblUsersTargetGroups ut ON ut.UserCn = u.user_id
        JOIN @targetGroupIds g ON g.id = ut.targetGroup_id JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
        WHERE u.training_id = t.id AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR tg.owner_id = @current_user_id
            OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @current_user_id))));
