-- fn_GetTrainingFreeWaitlistSeats(@mandator_id, @training_id): the free places of an event's waiting list (its size less the users waiting, not below
-- 0); with @mandator_id 0 unless the mandator may use the event (its own, of a title shared with it, or its trainings are multi-mandator)
SELECT CAST(max(0, ifnull(t.maxWaitList, 0) - s.waitingCount) AS int)
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id
WHERE t.id = @training_id
    AND (@mandator_id IS NULL OR t.mandator_id = @mandator_id OR fn_IsTrainingsMultiMandator(@mandator_id) = 1
        OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = t.trainingTitle_id AND m.mandator_id = @mandator_id))
