-- sp_ChangeExchangerState @qualificationExchanger_id, @state: marks an exchanger of a qualification as running (1) or not (0); 1 when there is no such exchanger
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblQualificationsExchangers WHERE id = @qualificationExchanger_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
UPDATE tblQualificationsExchangers SET exchangerState = @state WHERE id = @qualificationExchanger_id;
