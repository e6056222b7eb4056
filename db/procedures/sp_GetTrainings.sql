-- sp_GetTrainings @mandator_id, @cursorPos, @recordsPerPage, @title, @sortOrder, @date, @module_id, @status, @user_id, @archived_user_id, @ignoreDate, @year, @trainingTitle_id, @startDate, @endDate: a page (TotalCount: the number of all matches) of the
-- published events of the mandator (in the module @module_id: the event or its title; of the title @trainingTitle_id) whose title contains @title, created on or after @date; with @user_id (else @archived_user_id) only those the user has a status in
-- (statusCode, @status: only that status); unless @ignoreDate only those starting in @year and from @startDate up to @endDate. sortOrder (BOTraining.SortSpec): title for learners, start or end date, status; 36 (my trainings): the latest start first.
SELECT t.id, t.trainingTitle_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.description, i.educationTime, i.image_file_id,
    t.location, t.startDate, t.endDate, t.latestBookingDate, t.latestCancellation, t.isCancelled, i.created,
    us.statusCode, us.actionTime, COUNT(*) OVER () AS TotalCount
FROM tblTrainings t JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN vUserTrainingLastStatus us ON us.training_id = t.id AND us.user_id = ifnull(@user_id, @archived_user_id)
WHERE t.mandator_id = @mandator_id AND t.isPublished = 1
    AND (@module_id IS NULL OR EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND mi.item_id IN (t.id, t.trainingTitle_id)))
    AND (@trainingTitle_id IS NULL OR t.trainingTitle_id = @trainingTitle_id)
    AND (@title IS NULL OR i.title LIKE '%' || @title || '%' OR i.titleForLearners LIKE '%' || @title || '%')
    AND (@date IS NULL OR i.created >= @date)
    AND (ifnull(@user_id, @archived_user_id) IS NULL OR us.statusCode IS NOT NULL)
    AND (@status IS NULL OR us.statusCode = @status)
    AND (ifnull(@ignoreDate, 0) = 1 OR ((@year IS NULL OR CAST(strftime('%Y', t.startDate) AS int) = @year)
        AND (@startDate IS NULL OR t.startDate >= @startDate) AND (@endDate IS NULL OR t.startDate <= @endDate)))
ORDER BY CASE WHEN @sortOrder = 0 THEN ifnull(i.titleForLearners, i.title) END ASC, CASE WHEN @sortOrder = 1 THEN ifnull(i.titleForLearners, i.title) END DESC,
    CASE WHEN @sortOrder = 2 THEN t.startDate WHEN @sortOrder = 4 THEN t.endDate WHEN @sortOrder = 6 THEN us.statusCode END ASC,
    CASE WHEN @sortOrder = 3 THEN t.startDate WHEN @sortOrder = 5 THEN t.endDate WHEN @sortOrder = 7 THEN us.statusCode WHEN @sortOrder = 36 THEN t.startDate END DESC,
    t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
