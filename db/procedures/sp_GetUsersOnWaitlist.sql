-- sp_GetUsersOnWaitlist @training_id, @fromOUsubTree: the users waiting for a seat in an event, in the order they were put on the waiting list (fromOUsubTree: only those waiting for a seat of that organisation unit)
SELECT s.user_id AS userId, s.user_id, s.organisationUnit_id, s.actionTime
FROM vUserTrainingLastStatus s
WHERE s.training_id = @training_id AND s.statusCode = 'S27_IS_WAITING'
    AND (@fromOUsubTree IS NULL OR s.organisationUnit_id = @fromOUsubTree)
ORDER BY s.actionTime, s.id;
