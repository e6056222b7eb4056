-- sp_SetSCORMValue @VariableName, @Data, @VariableID, @SessionId, @theme_id, @RefId, @UserId, @ScoTimestamp: writes one
-- SCORM value of the user in the theme and SCO (RefId '' for values kept per theme) at @ScoTimestamp (now when NULL),
-- into his committed values and the history of his open theme session; the value of the run-time session @SessionId
-- (if it is kept in the database) is no longer dirty.
SET @ScoTimestamp = ifnull(@ScoTimestamp, getdate());
SELECT (SELECT t.id FROM tblThemeSessions t WHERE t.user_id = @UserId AND t.theme_id = @theme_id AND t.endDate IS NULL
        ORDER BY t.startDate DESC LIMIT 1) AS [@themeSession_id];
INSERT OR REPLACE INTO tblSCORMData (UserId, theme_id, RefID, VariableName, VariableID, Data, TimeStamp, themeSession_id)
VALUES (@UserId, @theme_id, ifnull(@RefId, ''), @VariableName, @VariableID, @Data, @ScoTimestamp, @themeSession_id);
INSERT INTO tblThemeSessionSCORMData (themeSession_id, user_id, theme_id, RefID, VariableName, Data, TimeStamp)
SELECT @themeSession_id, @UserId, @theme_id, ifnull(@RefId, ''), @VariableName, @Data, @ScoTimestamp
WHERE @themeSession_id IS NOT NULL;
UPDATE tblThemeSessions SET lastCommit = @ScoTimestamp WHERE id = @themeSession_id;
UPDATE tblSCORMSessionValues SET Data = @Data, bDirty = 0 WHERE SessionID = @SessionId AND Name = @VariableName;
