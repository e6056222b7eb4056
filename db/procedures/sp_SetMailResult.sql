-- sp_SetMailResult @id, @resultCode, @resultMessage: the sender’s result for a taken mail (QueuedMailState: 200 sent, 2 error)
UPDATE tblMails SET state = @resultCode, resultMessage = @resultMessage, sent = CASE WHEN @resultCode = 200 THEN getdate() ELSE sent END
WHERE id = @id;
