-- sp_GetActionIdentifier @user_id, @training_id, @actionCodeKey: the Identifier of the user's latest action of that code in an event (one row; NULL: none)
SELECT CAST((SELECT s.identifier FROM tblUserTrainingStatus s WHERE s.user_id = @user_id AND s.training_id = @training_id AND s.actionCodeKey = @actionCodeKey
    ORDER BY s.id DESC LIMIT 1) AS uniqueidentifier) AS Identifier;
