-- sp_SCORMLMSCommit @SessionID, @CreatedReason, @Timestamp, @IsFinal: commits the changed values of a SCORM session (LMSCommit) into the user's values of the theme and the history of the open theme session (started here when there is none); @IsFinal (LMSFinish) ends the theme session. Return 1: no such session.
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
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblScormSessions WHERE SessionID = @SessionID) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
