-- sp_GetTrainingEventCosts @trainingEvent_id: the cost entries of an event
SELECT id, trainingEvent_id, user_id, trainingEventCostType_id, amount, created
FROM tblTrainingEventCosts WHERE trainingEvent_id = @trainingEvent_id ORDER BY trainingEventCostType_id, user_id;
