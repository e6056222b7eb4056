-- sp_SetTrainingHostNightDates @training_id, @user_id, @trainer_id, @required, @nightStartDate, @nightEndDate, @hotel_id: sets the overnight stay of a participant (or trainer) in an event
DELETE FROM tblTrainingHostNightDates WHERE training_id = @training_id
    AND ((@user_id IS NOT NULL AND user_id = @user_id) OR (@trainer_id IS NOT NULL AND trainer_id = @trainer_id));
INSERT INTO tblTrainingHostNightDates (training_id, user_id, trainer_id, required, nightStartDate, nightEndDate, hotel_id)
VALUES (@training_id, @user_id, @trainer_id, ifnull(@required, 0), @nightStartDate, @nightEndDate, @hotel_id);
