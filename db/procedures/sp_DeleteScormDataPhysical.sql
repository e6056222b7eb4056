-- sp_DeleteScormDataPhysical @theme_id, @user_id: deletes the SCORM data of the user in the theme (NULL theme: in all
-- themes; NULL user: of all users): his committed values, his theme sessions with their history, the run-time sessions
-- with their values and the theme usage figures. Return 1: neither given (nothing is deleted).
SELECT CASE WHEN @theme_id IS NULL AND @user_id IS NULL THEN 1 ELSE 0 END AS [@refused];
DELETE FROM tblSCORMData WHERE @refused = 0 AND (@theme_id IS NULL OR theme_id = @theme_id) AND (@user_id IS NULL OR UserId = @user_id);
DELETE FROM tblThemeSessionSCORMData WHERE @refused = 0 AND (@theme_id IS NULL OR theme_id = @theme_id) AND (@user_id IS NULL OR user_id = @user_id);
DELETE FROM tblThemeSessions WHERE @refused = 0 AND (@theme_id IS NULL OR theme_id = @theme_id) AND (@user_id IS NULL OR user_id = @user_id);
DELETE FROM tblSCORMSessionValues WHERE @refused = 0 AND SessionID IN (SELECT SessionID FROM tblScormSessions
    WHERE (@theme_id IS NULL OR theme_id = @theme_id) AND (@user_id IS NULL OR UserID = @user_id));
DELETE FROM tblScormSessions WHERE @refused = 0 AND (@theme_id IS NULL OR theme_id = @theme_id) AND (@user_id IS NULL OR UserID = @user_id);
DELETE FROM tblStatsThemeUsagePerUser WHERE @refused = 0 AND (@theme_id IS NULL OR theme_id = @theme_id) AND (@user_id IS NULL OR user_id = @user_id);
SELECT @refused AS [@RETURN_VALUE];
