-- sp_ExchangersActionLogs @recordsInDatabase (in/out), @qualification_id, @exchangerCodeKey, @sortOrder, @fromDate, @toDate, @actionType, @cursorPos, @recordsPerPage: one page of the logged runs of a qualification's exchanger (by its codekey) with their action protocol entry: of the action given (EnumAction), from/to the dates given, sorted by @sortOrder ("<column> [asc|desc]": timestamp (default, newest first), action, hasErrors, userName)
DROP TABLE IF EXISTS temp.exchangerLogsFound;
CREATE TEMP TABLE exchangerLogsFound AS
SELECT l.id AS log_id
FROM tblExchangersLog l
JOIN tblQualificationsExchangers e ON e.id = l.qualificationExchanger_id
LEFT JOIN tblActionLog a ON a.id = l.actionLog_id
WHERE e.qualification_id = @qualification_id AND e.codeKey = @exchangerCodeKey
  AND (@actionType IS NULL OR a.action = @actionType)
  AND (@fromDate IS NULL OR l.timestamp >= @fromDate) AND (@toDate IS NULL OR l.timestamp <= @toDate);

SELECT count(*) AS [@recordsInDatabase] FROM temp.exchangerLogsFound;

SELECT l.id, l.qualificationExchanger_id, e.qualification_id, e.codeKey, l.actionLog_id, a.action, a.actionCodeKey, a.actionStatus,
    a.description, a.user_id, u.descUserCn AS userName, l.file_id, l.logFile_id, l.errorlogFile_id, l.hasErrors, l.timestamp
FROM tblExchangersLog l
JOIN tblQualificationsExchangers e ON e.id = l.qualificationExchanger_id
LEFT JOIN tblActionLog a ON a.id = l.actionLog_id
LEFT JOIN tableUsers u ON u.intUserCn = a.user_id
WHERE l.id IN (SELECT log_id FROM temp.exchangerLogsFound)
ORDER BY CASE WHEN lower(ifnull(@sortOrder, 'timestamp desc')) LIKE '% desc' THEN NULL
        ELSE CASE lower(trim(replace(lower(ifnull(@sortOrder, '')), ' asc', ''))) WHEN 'action' THEN a.action WHEN 'haserrors' THEN l.hasErrors
            WHEN 'username' THEN u.descUserCn ELSE l.timestamp END END ASC,
    CASE WHEN lower(ifnull(@sortOrder, 'timestamp desc')) LIKE '% desc'
        THEN CASE lower(trim(replace(lower(ifnull(@sortOrder, 'timestamp desc')), ' desc', ''))) WHEN 'action' THEN a.action WHEN 'haserrors' THEN l.hasErrors
            WHEN 'username' THEN u.descUserCn ELSE l.timestamp END END DESC,
    l.id DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 0);

DROP TABLE temp.exchangerLogsFound;
