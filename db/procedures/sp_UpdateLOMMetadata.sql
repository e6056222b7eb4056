-- sp_UpdateLOMMetadata @theme_id, @themestructure_id, @lom_id, @parent_lom_id, @data: sets the value of the LOM
-- element of the theme (of that course structure element, else of the manifest itself; under a section of
-- @parent_lom_id, when given): changes the values there are, else adds one.
UPDATE tblLOMMetadata SET data = @data
WHERE theme_id = @theme_id AND lom_id = @lom_id
  AND ifnull(themestructure_id, '') = ifnull(@themestructure_id, '')
  AND (@parent_lom_id IS NULL OR parent_id IN (SELECT p.id FROM tblLOMMetadata p WHERE p.theme_id = @theme_id AND p.lom_id = @parent_lom_id));

INSERT INTO tblLOMMetadata (id, theme_id, themestructure_id, parent_id, lom_id, language_id, data, ref_id, manifesttag_id)
SELECT lower(newid()), @theme_id, @themestructure_id,
       (SELECT p.id FROM tblLOMMetadata p WHERE p.theme_id = @theme_id AND p.lom_id = @parent_lom_id LIMIT 1),
       @lom_id, NULL, @data, (SELECT s.identifier FROM tblThemeStructures s WHERE s.id = @themestructure_id),
       (SELECT id FROM tblManifestTags WHERE name = CASE WHEN @themestructure_id IS NULL THEN 'general' ELSE 'item' END)
WHERE changes() = 0;

SELECT 0 AS [@RETURN_VALUE];
