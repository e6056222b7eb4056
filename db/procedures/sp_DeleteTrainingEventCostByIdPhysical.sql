-- sp_DeleteTrainingEventCostByIdPhysical @id: deletes a cost entry
DELETE FROM tblTrainingEventCosts WHERE id = @id;
