-- sp_GetSCORMValue @VariableName, @theme_id, @RefId, @UserId: the committed value of a SCORM data model element in a theme, of one SCO (RefId; '' for values kept per theme, NULL: all) and user (NULL: all users)
SELECT d.UserId AS user_id, d.RefID AS ref_id, d.VariableName, d.Data, d.TimeStamp, d.themeSession_id
FROM tblSCORMData d
WHERE d.VariableName = @VariableName AND d.theme_id = @theme_id
  AND (@RefId IS NULL OR d.RefID = @RefId)
  AND (@UserId IS NULL OR d.UserId = @UserId)
ORDER BY d.UserId, d.RefID;
