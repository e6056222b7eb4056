-- sp_GetTrainingCosts @current_user_id, @mandator_id, @orgUnitIds, @targetGroupIds, @startDate, @endDate, @cursorPos, @recordsPerPage, @childManagersOnly: a page of the mandator's events (starting in the period) with their costs, each row with recordsInDatabase (all events) and costSummary (the costs of all of them)
SELECT t.id AS training_id, i.title, i.titleForLearners, t.startDate, t.endDate,
    CAST(ifnull((SELECT SUM(c.amount) FROM tblTrainingEventCosts c WHERE c.trainingEvent_id = t.id), 0) AS decimal(18, 2)) AS amount,
    COUNT(*) OVER () AS recordsInDatabase,
    CAST(SUM(ifnull((SELECT SUM(c.amount) FROM tblTrainingEventCosts c WHERE c.trainingEvent_id = t.id), 0)) OVER () AS int) AS costSummary
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE t.mandator_id = @mandator_id
    AND (@startDate IS NULL OR t.startDate >= @startDate) AND (@endDate IS NULL OR t.startDate <= @endDate)
    AND EXISTS (SELECT 1 FROM tblTrainingEventCosts c WHERE c.trainingEvent_id = t.id)
ORDER BY t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
