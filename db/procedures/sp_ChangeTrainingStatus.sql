-- sp_ChangeTrainingStatus @training_id, @current_user_id, @isCancelled, @isClosed: cancels and/or closes an event (a parameter left out keeps the value)
UPDATE tblTrainings SET isCancelled = ifnull(@isCancelled, isCancelled), isClosed = ifnull(@isClosed, isClosed),
    changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @training_id;
