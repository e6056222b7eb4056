-- sp_ExchangerAddLogEntry @qualificationExchanger_id, @actionLog_id, @file_id, @logFile_id, @errorlogFile_id, @hasErrors: logs a run of an exchanger; 1 when there is no such exchanger
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblQualificationsExchangers WHERE id = @qualificationExchanger_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
INSERT INTO tblExchangersLog (qualificationExchanger_id, actionLog_id, file_id, logFile_id, errorlogFile_id, hasErrors, timestamp)
SELECT @qualificationExchanger_id, @actionLog_id, @file_id, @logFile_id, @errorlogFile_id, @hasErrors, getdate()
WHERE @RETURN_VALUE = 0;
