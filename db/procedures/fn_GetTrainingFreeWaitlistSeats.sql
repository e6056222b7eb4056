-- fn_GetTrainingFreeWaitlistSeats(@mandator_id, @training_id): the free places of an event's waiting list (its size less the users waiting, not below
-- 0); with @mandator_id 0 unless the mandator may use the event (fn_IsTrainingOfMandator)
SELECT CAST(max(0, ifnull(t.maxWaitList, 0) - s.waitingCount) AS int)
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id
WHERE t.id = @training_id
    AND (@mandator_id IS NULL OR fn_IsTrainingOfMandator(@mandator_id, t.id) = 1)
