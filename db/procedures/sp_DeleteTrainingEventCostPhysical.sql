-- sp_DeleteTrainingEventCostPhysical @trainingEvent_id, @user_id, @trainingEventCostType_id: deletes the cost of a type for an event (and user)
DELETE FROM tblTrainingEventCosts WHERE trainingEvent_id = @trainingEvent_id AND trainingEventCostType_id = @trainingEventCostType_id
    AND ifnull(user_id, -1) = ifnull(@user_id, -1);
