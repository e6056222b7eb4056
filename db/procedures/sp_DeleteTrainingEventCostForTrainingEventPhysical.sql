-- sp_DeleteTrainingEventCostForTrainingEventPhysical @trainingEvent_id: deletes all costs of an event
DELETE FROM tblTrainingEventCosts WHERE trainingEvent_id = @trainingEvent_id;
