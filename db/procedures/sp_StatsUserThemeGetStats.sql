-- sp_StatsUserThemeGetStats @mandator_id, @user_id, @theme_id, @firstSession OUTPUT, @lastSession OUTPUT, @lastSessionDurationSec OUTPUT, @overallSessionDurationSec OUTPUT, @sessionCount OUTPUT: a user's sessions in a theme of the mandator: when the first and the last began, the length in seconds of the last and of all (to the end, else the last commit), how many
SELECT min(s.startDate) AS [@firstSession], max(s.startDate) AS [@lastSession],
    CAST((SELECT DATEDIFF(second, l.startDate, ifnull(l.endDate, l.lastCommit)) FROM tblThemeSessions l
        WHERE l.user_id = @user_id AND l.theme_id = @theme_id ORDER BY l.startDate DESC LIMIT 1) AS int) AS [@lastSessionDurationSec],
    CAST(sum(DATEDIFF(second, s.startDate, ifnull(s.endDate, s.lastCommit))) AS int) AS [@overallSessionDurationSec],
    count(s.id) AS [@sessionCount]
FROM tblThemeSessions s
WHERE s.user_id = @user_id AND s.theme_id = @theme_id
  AND EXISTS (SELECT 1 FROM vItemsCurrent i WHERE i.id = s.theme_id AND i.mandator_id = @mandator_id);
