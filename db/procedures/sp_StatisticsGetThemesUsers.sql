-- sp_StatisticsGetThemesUsers @current_user_id, @mandator_id, @pattern1, @pattern2, @sortOrder, @singleTheme_id, @tgm_user_id: per theme of the mandator (the one given) the users of the mandator who have sessions or a status in it (of target groups @tgm_user_id manages when given, else those the current user may see; name or login matching the patterns): theme_id, themeTitle, user_id, login, names, their latest status, its date, their sessions and minutes; by theme, then last name (@sortOrder 1: descending)
SELECT t.id AS theme_id, t.title AS themeTitle, u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname,
    ifnull(h.status, 0) AS status, h.startDate AS statusDate,
    CAST((SELECT count(*) FROM tblThemeSessions s WHERE s.theme_id = t.id AND s.user_id = u.intUserCn) AS int) AS sessionsCount,
    CAST((SELECT ifnull(sum(DATEDIFF(minute, s.startDate, ifnull(s.endDate, s.lastCommit))), 0) FROM tblThemeSessions s
        WHERE s.theme_id = t.id AND s.user_id = u.intUserCn) AS int) AS minutes
FROM vItemsCurrent t
JOIN v_Users u ON u.mandator_id = @mandator_id
    AND (u.intUserCn IN (SELECT user_id FROM tblThemeSessions WHERE theme_id = t.id) OR u.intUserCn IN (SELECT user_id FROM tblStatusUserItemHistory WHERE item_id = t.id))
LEFT JOIN vUserItemLastStatus h ON h.user_id = u.intUserCn AND h.item_id = t.id
WHERE t.mandator_id = @mandator_id AND t.itemType_id = 1 AND t.deleted IS NULL AND (@singleTheme_id IS NULL OR t.id = @singleTheme_id)
  AND (@pattern1 IS NULL OR u.descUserCn LIKE @pattern1 OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.descUserCn LIKE @pattern2 OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE @pattern2)
  AND dbo.fn_StatsUserVisible(u.intUserCn, ifnull(@tgm_user_id, @current_user_id)) = 1
ORDER BY t.title, CASE WHEN ifnull(@sortOrder, 0) = 0 THEN u.lastname END ASC, CASE WHEN @sortOrder = 1 THEN u.lastname END DESC, u.firstname;
