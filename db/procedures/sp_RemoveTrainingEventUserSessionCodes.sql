-- sp_RemoveTrainingEventUserSessionCodes @user_ids, @training_id: forgets the virtual class room session codes of the users in an event
UPDATE tblUserTrainingStatus SET viteroSessionCode = NULL, sessionCode = NULL
WHERE training_id = @training_id AND user_id IN (SELECT id FROM @user_ids) AND (viteroSessionCode IS NOT NULL OR sessionCode IS NOT NULL);
