-- sp_GetLOMValuesFromThemesByUser @lom_id, @user_id, @language_id: the values (data) the LOM element has in the metadata
-- of the themes the user has (vUserItems; not deleted, available for learners), in the language @language_id or
-- without a language, each once, with the number of those themes having it (themeCount).
SELECT m.data, CAST(COUNT(DISTINCT m.theme_id) AS int) AS themeCount
FROM tblLOMMetadata m
JOIN vItemsCurrent i ON i.id = m.theme_id AND i.deleted IS NULL AND i.isAvailableForLearners = 1
WHERE m.lom_id = @lom_id AND ifnull(m.data, '') <> ''
  AND (m.language_id IS NULL OR m.language_id = @language_id)
  AND m.theme_id IN (SELECT item_id FROM vUserItems WHERE user_id = @user_id)
GROUP BY m.data
ORDER BY m.data;
