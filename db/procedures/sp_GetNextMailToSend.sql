-- sp_GetNextMailToSend @processId: takes the oldest mail to send (state 0, not taken, due) for the process and returns it
SET @id = (SELECT id FROM tblMails WHERE state = 0 AND processId IS NULL AND (dateToSend IS NULL OR dateToSend <= getdate()) ORDER BY created, rowid LIMIT 1);
UPDATE tblMails SET processId = @processId WHERE id = @id;
SELECT id, created, codekey, language_id, mandator_id, user_id, mailTo, mailCC, mailBCC, mailFrom, mailFromFriendlyName,
    subject, body, dateToSend, state, context_id, attachmentIds, alternateViewMIME, alternateViewContents, additionalHeaders, processId
FROM tblMails WHERE id = @id;
