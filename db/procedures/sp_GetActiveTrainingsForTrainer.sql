-- sp_GetActiveTrainingsForTrainer @trainerId, @mandatorId: the ids of the events of the mandator that the trainer trains and that have not ended and are not cancelled, by start date
SELECT t.id
FROM tblTrainingsTrainers x JOIN tblTrainings t ON t.id = x.training_id
WHERE x.trainer_id = @trainerId AND t.mandator_id = @mandatorId AND t.isCancelled = 0 AND ifnull(t.endDate, t.startDate) >= getdate()
ORDER BY t.startDate;
