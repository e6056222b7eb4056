-- sp_GetLastScormSessionTime @user_id, @theme_id, @ref_id: when the user last committed SCORM data in the theme (TimeStamp;
-- in the SCO @ref_id, in any SCO when NULL); no row when he never did
SELECT d.TimeStamp
FROM tblSCORMData d
WHERE d.UserId = @user_id AND d.theme_id = @theme_id AND (@ref_id IS NULL OR d.RefID = @ref_id)
ORDER BY d.TimeStamp DESC
LIMIT 1;
