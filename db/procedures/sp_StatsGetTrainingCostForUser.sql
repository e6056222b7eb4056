-- sp_StatsGetTrainingCostForUser @user_id, @dateRange_start, @dateRange_end: the events a user took part in (booked or participated) in the period, with their costs for the user
SELECT t.id AS training_id, t.startDate, t.endDate, s.statusCode,
    (SELECT SUM(c.amount) FROM tblTrainingEventCosts c WHERE c.trainingEvent_id = t.id AND (c.user_id = @user_id OR c.user_id IS NULL)) AS amount
FROM tblTrainings t
JOIN tblUserTrainingStatus s ON s.training_id = t.id AND s.user_id = @user_id
    AND s.id = (SELECT MAX(s2.id) FROM tblUserTrainingStatus s2 WHERE s2.training_id = t.id AND s2.user_id = @user_id)
WHERE s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND (@dateRange_start IS NULL OR t.startDate >= @dateRange_start)
    AND (@dateRange_end IS NULL OR t.startDate <= @dateRange_end)
ORDER BY t.startDate;
