-- sp_RemoveTrainingHostNightDates @training_id, @user_id: removes the overnight stay of a participant in an event
DELETE FROM tblTrainingHostNightDates WHERE training_id = @training_id AND user_id = @user_id;
