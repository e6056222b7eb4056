-- sp_GetTrainingTitles @mandator_id, @multiMandator, @filter, @filterWorkflow, @filterDepartment, @tagFilter, @orgUnitIds, @targetGroupIds, @eventsFromDate, @eventsUntilDate, @module_id, @trainer_id, @withUsersOnly, @withParticipatedUsersOnly, @withFeedbackOnly, @onlyArchived, @sortOrder, @recordsPerPage, @cursorPos, @currentUserId, @hasFullItemRight, @childManagersOnly, @isAuthorizedForAllTgsContent, @recordsInDatabase OUTPUT: a page of the training titles (of the mandator, or all with multiMandator) matching the filters, by title (sortOrder odd: descending)
SELECT COUNT(*) AS [@recordsInDatabase]
FROM tblTrainingTitles tt LEFT JOIN vItemsCurrent i ON i.id = tt.id
WHERE (@mandator_id IS NULL OR tt.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1
        OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = tt.id AND m.mandator_id = @mandator_id))
    AND (@filter IS NULL OR i.title LIKE '%' || @filter || '%' OR i.tag LIKE '%' || @filter || '%')
    AND (@filterWorkflow IS NULL OR tt.workflow = @filterWorkflow)
    AND (@filterDepartment IS NULL OR tt.department = @filterDepartment)
    AND (@tagFilter IS NULL OR i.tag LIKE '%' || @tagFilter || '%')
    AND (@trainer_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblTrainingsTrainers tr ON tr.training_id = t.id WHERE t.trainingTitle_id = tt.id AND tr.trainer_id = @trainer_id))
    AND (@withUsersOnly IS NULL OR @withUsersOnly = 0 OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblUserTrainingStatus s ON s.training_id = t.id WHERE t.trainingTitle_id = tt.id))
    AND (@onlyArchived IS NULL OR tt.isArchived = @onlyArchived);
SELECT tt.id, tt.id AS trainingTitle_id, tt.mandator_id, i.title, i.titleForLearners, i.tag, tt.workflow, tt.department, tt.isArchived,
    tt.trainingType_id, tt.calendarColor, tt.protocolType_id, tt.allowReservation,
    CAST((SELECT COUNT(*) FROM tblTrainings t WHERE t.trainingTitle_id = tt.id) AS int) AS trainingEvents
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
ORDER BY CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN i.title END ASC, CASE WHEN @sortOrder % 2 = 1 THEN i.title END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
