-- sp_GetTrainingEventUserSessionCode @user_id, @training_id: the user's session code of the event's virtual class room,
-- stored with his last booking action of the event.
SELECT s.viteroSessionCode FROM vUserTrainingLastStatus s
WHERE s.user_id = @user_id AND s.training_id = @training_id AND s.viteroSessionCode IS NOT NULL;
