-- sp_GetTrainersInTrainingsRange @startDate, @endDate, @trainer_id: the trainers (only @trainer_id when given) of the events (not cancelled) that overlap the period, each with the event (training_id, title, startDate, endDate), by trainer and start date
SELECT tr.id AS trainer_id, tr.user_id, CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName,
    t.id AS training_id, i.title, t.startDate, t.endDate, t.location
FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id JOIN tblTrainings t ON t.id = x.training_id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE t.isCancelled = 0 AND t.startDate < @endDate AND ifnull(t.endDate, t.startDate) > @startDate
    AND (@trainer_id IS NULL OR tr.id = @trainer_id)
ORDER BY lastName, firstName, t.startDate;
