-- sp_LogAction @mandator_id, @user_id, @action, @actionCodeKey, @actionStatus, @description, @executionTime,
-- @logObject_id, @logObject2_id, @logObjectInt_id, @logObjectInt2_id, @attachmentName, @attachment:
-- writes an entry of the action protocol; its id is the result.
SELECT lower(newid()) AS [@log_id];

INSERT INTO tblActionLog (id, mandator_id, user_id, action, actionCodeKey, actionStatus, description, executionTime,
    logObject_id, logObject2_id, logObjectInt_id, logObjectInt2_id, attachmentName, attachment, created)
VALUES (@log_id, @mandator_id, @user_id, @action, @actionCodeKey, @actionStatus, @description, @executionTime,
    @logObject_id, @logObject2_id, @logObjectInt_id, @logObjectInt2_id, @attachmentName, @attachment, getdate());

SELECT id FROM tblActionLog WHERE id = @log_id;
