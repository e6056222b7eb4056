-- sp_RemoveTrainersFromTrainingEvent @trainingId, @trainerId: takes a trainer (NULL: all trainers) off an event
DELETE FROM tblTrainingsTrainers WHERE training_id = @trainingId AND (@trainerId IS NULL OR trainer_id = @trainerId);
