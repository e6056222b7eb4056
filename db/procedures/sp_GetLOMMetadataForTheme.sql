-- sp_GetLOMMetadataForTheme @theme_id, @lom_id, @parent_lom_id: the value (data) of the LOM element of the theme (under a
-- section @parent_lom_id, when given), of the manifest itself before one of its course structure elements.
SELECT m.data
FROM tblLOMMetadata m
WHERE m.theme_id = @theme_id AND m.lom_id = @lom_id
  AND (@parent_lom_id IS NULL OR m.parent_id IN (SELECT p.id FROM tblLOMMetadata p WHERE p.theme_id = @theme_id AND p.lom_id = @parent_lom_id))
ORDER BY CASE WHEN m.themestructure_id IS NULL THEN 0 ELSE 1 END, m.language_id
LIMIT 1;
