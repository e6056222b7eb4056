-- sp_GetThemeSessions @theme_id, @user_id: the user's sessions in the theme, the youngest first
SELECT id, user_id, theme_id, startDate, startDate AS insertdate, lastCommit, endDate, createdReason
FROM tblThemeSessions
WHERE theme_id = @theme_id AND user_id = @user_id
ORDER BY startDate DESC;
