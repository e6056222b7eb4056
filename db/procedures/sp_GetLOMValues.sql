-- sp_GetLOMValues @lom_id: the values (data) the LOM element has in the metadata of the themes (not deleted), each
-- once, with the number of themes having it (themeCount).
SELECT m.data, CAST(COUNT(DISTINCT m.theme_id) AS int) AS themeCount
FROM tblLOMMetadata m
JOIN vItemsCurrent i ON i.id = m.theme_id AND i.deleted IS NULL
WHERE m.lom_id = @lom_id AND ifnull(m.data, '') <> ''
GROUP BY m.data
ORDER BY m.data;
