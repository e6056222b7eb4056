-- sp_GetThemeSession @themeSession_id: the theme session (a user's session in a theme)
SELECT id, user_id, theme_id, startDate, startDate AS insertdate, lastCommit, endDate, createdReason
FROM tblThemeSessions
WHERE id = @themeSession_id;
