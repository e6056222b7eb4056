-- sp_CreateMail @id, @codekey, @language_id, @mandator_id, @user_id, @mailTo, @mailCC, @mailBCC, @context_id, @mailFrom, @mailFromFriendlyName, @subject, @body, @attachmentIds, @dateToSend, @alternateViewMIME, @alternateViewContents, @activated, @additionalHeaders: queues a mail (state 0 to send, -1 when its template is deactivated)
INSERT INTO tblMails (id, created, codekey, language_id, mandator_id, user_id, mailTo, mailCC, mailBCC, mailFrom,
    mailFromFriendlyName, subject, body, dateToSend, state, context_id, attachmentIds, alternateViewMIME,
    alternateViewContents, additionalHeaders)
VALUES (ifnull(@id, newid()), getdate(), @codekey, @language_id, @mandator_id, @user_id, @mailTo, @mailCC, @mailBCC, @mailFrom,
    @mailFromFriendlyName, @subject, @body, @dateToSend, CASE WHEN ifnull(@activated, 1) = 0 THEN -1 ELSE 0 END, @context_id,
    @attachmentIds, @alternateViewMIME, @alternateViewContents, @additionalHeaders);
