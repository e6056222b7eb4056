-- sp_GetTrainersForOptimizedUpload @trainingId: the trainers of an event as the virtual class room upload reads them (MasterData_TrainerDataID: the trainer's id), by their position
SELECT x.trainer_id AS MasterData_TrainerDataID, tr.user_id, x.sortOrder, x.virtualSessionCode
FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id
WHERE x.training_id = @trainingId AND tr.isDeleted = 0
ORDER BY x.sortOrder;
