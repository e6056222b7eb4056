-- sp_UpdatePreDeletionDailyLog @dailyLog_id, @message: appends the message to the log of a clean-up run; 1 when there is no such run
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblCleanUpDailyLog WHERE id = @dailyLog_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
UPDATE tblCleanUpDailyLog SET message = ifnull(message, '') || @message WHERE id = @dailyLog_id;
