-- sp_SaveTrainingEventCost @trainingEvent_id, @user_id, @trainingEventCostType_id, @amount: sets the cost of a type for an event (and user, if given)
DELETE FROM tblTrainingEventCosts WHERE trainingEvent_id = @trainingEvent_id AND trainingEventCostType_id = @trainingEventCostType_id
    AND ifnull(user_id, -1) = ifnull(@user_id, -1);
INSERT INTO tblTrainingEventCosts (id, trainingEvent_id, user_id, trainingEventCostType_id, amount, created)
VALUES (newid(), @trainingEvent_id, @user_id, @trainingEventCostType_id, @amount, getdate());
