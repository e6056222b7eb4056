-- sp_SavePreDeletionDailyLog @mandator_id, @type, @deleteStart, @deleteEnd, @countDeleted, @message, @result: logs a clean-up run (type 0 pre-deletion, 1 physical deletion) and returns its id
INSERT INTO tblCleanUpDailyLog (mandator_id, type, deleteStart, deleteEnd, countDeleted, message, result)
VALUES (@mandator_id, @type, @deleteStart, @deleteEnd, @countDeleted, @message, @result);
SELECT CAST(last_insert_rowid() AS int) AS id;
