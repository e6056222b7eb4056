-- sp_SaveStatusPreDeletionDetails @dailyLog_id, @predeletedStatuses typeGuidList: records the statuses a pre-deletion run handed to archived users; 1 when there is no such run
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblCleanUpDailyLog WHERE id = @dailyLog_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
INSERT INTO tblPreDeletionDetail (dailyLog_id, status_id)
SELECT @dailyLog_id, p.id FROM @predeletedStatuses p WHERE @RETURN_VALUE = 0;
