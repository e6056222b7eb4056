-- sp_ApplyTrainerToTrainingEvent @trainerId, @trainingId, @sortOrder, @virtualSessionCode: assigns a trainer to an event at the position sortOrder (again: moves it there)
DELETE FROM tblTrainingsTrainers WHERE training_id = @trainingId AND trainer_id = @trainerId;
INSERT INTO tblTrainingsTrainers (training_id, trainer_id, sortOrder, virtualSessionCode)
VALUES (@trainingId, @trainerId, ifnull(@sortOrder, 1), @virtualSessionCode);
