-- sp_GetTrainingEventUserNote @user_id, @training_id: the organizer's note on a user in an event (kept with the user's current status row)
SELECT s.note FROM vUserTrainingLastStatus s WHERE s.user_id = @user_id AND s.training_id = @training_id;
