-- sp_GetTrainingTitles @mandator_id, @multiMandator, @filter, @filterWorkflow, @filterDepartment, @tagFilter, @orgUnitIds, @targetGroupIds, @eventsFromDate, @eventsUntilDate, @module_id, @trainer_id, @withUsersOnly, @withParticipatedUsersOnly, @withFeedbackOnly, @onlyArchived, @sortOrder, @recordsPerPage, @cursorPos, @currentUserId, @hasFullItemRight, @childManagersOnly, @isAuthorizedForAllTgsContent, @recordsInDatabase OUTPUT: a page of the training titles (of the mandator, or all with multiMandator) matching the filters, by title (sortOrder odd: descending).
-- Only titles @currentUserId may see (@hasFullItemRight, or he owns the item, its global right is read or write, or an organisation unit of his has a right on it);
-- @eventsFromDate/@eventsUntilDate: with an event starting in the period; @module_id: in the module; @withParticipatedUsersOnly: with an event a user took part in;
-- @withFeedbackOnly: with an event a participant finished his feedback for; @orgUnitIds: with an event with a user of the units (with @childManagersOnly only the users
-- assigned to them directly, else also those of the units below); @targetGroupIds: with an event with a user of the target groups (of them only those
-- @currentUserId owns or manages unless @isAuthorizedForAllTgsContent).
DROP TABLE IF EXISTS temp.trainingTitlesByFilter;

CREATE TEMP TABLE trainingTitlesByFilter AS
SELECT tt.id
FROM tblTrainingTitles tt LEFT JOIN vItemsCurrent i ON i.id = tt.id
WHERE (@mandator_id IS NULL OR tt.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1
        OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = tt.id AND m.mandator_id = @mandator_id))
    AND (@filter IS NULL OR i.title LIKE '%' || @filter || '%' OR i.tag LIKE '%' || @filter || '%')
    AND (@filterWorkflow IS NULL OR tt.workflow = @filterWorkflow)
    AND (@filterDepartment IS NULL OR tt.department = @filterDepartment)
    AND (@tagFilter IS NULL OR i.tag LIKE '%' || @tagFilter || '%')
    AND (@trainer_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblTrainingsTrainers tr ON tr.training_id = t.id WHERE t.trainingTitle_id = tt.id AND tr.trainer_id = @trainer_id))
    AND (@withUsersOnly IS NULL OR @withUsersOnly = 0 OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblUserTrainingStatus s ON s.training_id = t.id WHERE t.trainingTitle_id = tt.id))
    AND (@onlyArchived IS NULL OR tt.isArchived = @onlyArchived)
    AND (ifnull(@hasFullItemRight, 0) = 1 OR i.owner_id = @currentUserId OR i.rightGlobal > 0
        OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                   WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @currentUserId))
    AND (@eventsFromDate IS NULL OR EXISTS (SELECT 1 FROM tblTrainings t WHERE t.trainingTitle_id = tt.id AND t.startDate >= @eventsFromDate))
    AND (@eventsUntilDate IS NULL OR EXISTS (SELECT 1 FROM tblTrainings t WHERE t.trainingTitle_id = tt.id AND t.startDate <= @eventsUntilDate
        AND (@eventsFromDate IS NULL OR t.startDate >= @eventsFromDate)))
    AND (@module_id IS NULL OR EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.module_id = @module_id AND mi.item_id = tt.id AND mi.isTempVersion = 0))
    AND (ifnull(@withParticipatedUsersOnly, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainings t JOIN vUserTrainingLastStatus s ON s.training_id = t.id
        WHERE t.trainingTitle_id = tt.id AND s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')))
    AND (ifnull(@withFeedbackOnly, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblTrainingFeedback f ON f.training_id = t.id
        WHERE t.trainingTitle_id = tt.id AND f.finished IS NOT NULL))
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblUserTrainingStatus s ON s.training_id = t.id
        JOIN tblUsersOrganisationUnits uo ON uo.user_id = s.user_id
        WHERE t.trainingTitle_id = tt.id AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
            UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblUserTrainingStatus s ON s.training_id = t.id
        JOIN tblUsersTargetGroups ut ON ut.UserCn = s.user_id JOIN @targetGroupIds g ON g.id = ut.targetGroup_id JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
        WHERE t.trainingTitle_id = tt.id AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR tg.owner_id = @currentUserId
            OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @currentUserId))));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingTitlesByFilter;

SELECT tt.id, tt.id AS trainingTitle_id, tt.mandator_id, i.title, i.titleForLearners, i.tag, tt.workflow, tt.department, tt.isArchived,
    tt.trainingType_id, tt.calendarColor, tt.protocolType_id, tt.allowReservation,
    CAST((SELECT COUNT(*) FROM tblTrainings t WHERE t.trainingTitle_id = tt.id) AS int) AS trainingEvents
FROM temp.trainingTitlesByFilter f JOIN tblTrainingTitles tt ON tt.id = f.id LEFT JOIN vItemsCurrent i ON i.id = tt.id
ORDER BY CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN i.title END ASC, CASE WHEN @sortOrder % 2 = 1 THEN i.title END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingTitlesByFilter;
