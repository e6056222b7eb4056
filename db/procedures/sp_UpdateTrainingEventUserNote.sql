-- sp_UpdateTrainingEventUserNote @user_id, @training_id, @newNote: sets the organizer's note on a user in an event (on the user's current status row)
UPDATE tblUserTrainingStatus SET note = @newNote
WHERE id = (SELECT MAX(s.id) FROM tblUserTrainingStatus s WHERE s.user_id = @user_id AND s.training_id = @training_id);
