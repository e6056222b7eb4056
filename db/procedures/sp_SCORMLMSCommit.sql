-- sp_SCORMLMSCommit @SessionID, @CreatedReason, @Timestamp, @IsFinal: commits the changed values of a SCORM session (LMSCommit) into the user's values of the theme and the history of the open theme session (started here when there is none); @IsFinal (LMSFinish) ends the theme session. The user's status in the theme follows his committed values: a new status entry (and tblStatusUserCourse) when status or score changed. Return 1: no such session.
SET @Timestamp = ifnull(@Timestamp, getdate());
INSERT INTO tblThemeSessions (id, user_id, theme_id, startDate, createdReason)
SELECT newid(), s.UserID, s.theme_id, @Timestamp, @CreatedReason
FROM tblScormSessions s
WHERE s.SessionID = @SessionID
  AND NOT EXISTS (SELECT 1 FROM tblThemeSessions t WHERE t.user_id = s.UserID AND t.theme_id = s.theme_id AND t.endDate IS NULL);
SELECT t.id AS [@themeSession_id]
FROM tblThemeSessions t JOIN tblScormSessions s ON t.user_id = s.UserID AND t.theme_id = s.theme_id
WHERE s.SessionID = @SessionID AND t.endDate IS NULL;
UPDATE tblThemeSessions SET lastCommit = @Timestamp WHERE id = @themeSession_id;
INSERT OR REPLACE INTO tblSCORMData (UserId, theme_id, RefID, VariableName, VariableID, Data, TimeStamp, themeSession_id)
SELECT s.UserID, s.theme_id, CASE WHEN var.ScopeIsTheme = 1 THEN '' ELSE s.RefID END, v.Name, v.VariableID, v.Data, @Timestamp, @themeSession_id
FROM tblSCORMSessionValues v
JOIN tblScormSessions s ON s.SessionID = v.SessionID
JOIN tblSCORMVariable var ON var.ID = v.VariableID
WHERE v.SessionID = @SessionID AND v.bDirty <> 0;
INSERT INTO tblThemeSessionSCORMData (themeSession_id, user_id, theme_id, RefID, VariableName, Data, TimeStamp, createdReason)
SELECT @themeSession_id, s.UserID, s.theme_id, CASE WHEN var.ScopeIsTheme = 1 THEN '' ELSE s.RefID END, v.Name, v.Data, @Timestamp, @CreatedReason
FROM tblSCORMSessionValues v
JOIN tblScormSessions s ON s.SessionID = v.SessionID
JOIN tblSCORMVariable var ON var.ID = v.VariableID
WHERE v.SessionID = @SessionID AND v.bDirty <> 0;
UPDATE tblSCORMSessionValues SET bDirty = 0 WHERE SessionID = @SessionID AND bDirty <> 0;
UPDATE tblThemeSessions SET endDate = @Timestamp WHERE id = @themeSession_id AND @IsFinal = 1;
-- the status as BOScormData.ProcessThemeForUser counts the trackable SCOs: passed (2) when all are completed or passed, failed (3) when one failed, else in progress (1); the score is the average of their raw scores
DECLARE @user_id int;
DECLARE @theme_id uniqueidentifier;
DECLARE @status int;
DECLARE @score decimal(5, 2);
DECLARE @status_id uniqueidentifier;
SELECT s.UserID AS [@user_id], s.theme_id AS [@theme_id],
       CASE WHEN EXISTS (SELECT 1 FROM tblSCORMData d JOIN tblThemeStructures t ON t.theme_id = d.theme_id AND t.identifier = d.RefID AND t.isTempVersion = 0 AND t.trackable = 1
                         WHERE d.UserId = s.UserID AND d.theme_id = s.theme_id AND d.VariableName = 'cmi.core.lesson_status' AND lower(d.Data) = 'failed') THEN 3
            WHEN p.scoCount > 0 AND p.completedScoCount = p.scoCount THEN 2 ELSE 1 END AS [@status],
       (SELECT round(avg(CAST(d.Data AS REAL)), 2) FROM tblSCORMData d JOIN tblThemeStructures t ON t.theme_id = d.theme_id AND t.identifier = d.RefID AND t.isTempVersion = 0 AND t.trackable = 1
        WHERE d.UserId = s.UserID AND d.theme_id = s.theme_id AND d.VariableName = 'cmi.core.score.raw' AND d.Data <> '') AS [@score]
FROM tblScormSessions s JOIN vScormUserThemeProgress p ON p.theme_id = s.theme_id AND p.user_id = s.UserID
WHERE s.SessionID = @SessionID;
SELECT newid() AS [@status_id]
WHERE @user_id IS NOT NULL
  AND NOT EXISTS (SELECT 1 FROM vUserItemLastStatus h WHERE h.user_id = @user_id AND h.item_id = @theme_id AND h.status = @status AND h.score IS @score);
IF @status_id IS NOT NULL BEGIN
UPDATE tblStatusUserItemHistory SET endDate = @Timestamp
WHERE id = (SELECT h.id FROM vUserItemLastStatus h WHERE h.user_id = @user_id AND h.item_id = @theme_id);
INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, score, startDate, session_id, createdReason_id)
VALUES (@status_id, @user_id, @theme_id, @status, @score, @Timestamp, @themeSession_id, @CreatedReason);
EXEC sp_CalculateStateForThemeForUser @user_id, @theme_id, @CreatedReason
END
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblScormSessions WHERE SessionID = @SessionID) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
