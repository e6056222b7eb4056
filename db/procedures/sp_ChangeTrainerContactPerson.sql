-- sp_ChangeTrainerContactPerson @id, @user_id, @contactPersonID: sets the contact person (a user; NULL: none) of the trainer @id, or of the internal trainer of the user @user_id when no id is given; return status: the number of trainers changed
UPDATE tblTrainers SET contactPersonID = @contactPersonID
WHERE isDeleted = 0 AND ((@id IS NOT NULL AND id = @id) OR (@id IS NULL AND @user_id IS NOT NULL AND user_id = @user_id));
SELECT changes() AS [@RETURN_VALUE];
