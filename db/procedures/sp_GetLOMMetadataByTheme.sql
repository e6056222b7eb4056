-- sp_GetLOMMetadataByTheme @theme_id, @lom_id, @category_lom_id, @manifesttag_id: the value (data) of the LOM element
-- in the section @category_lom_id of the theme's metadata filed under the manifest tag (the first one by language).
SELECT m.data, m.language_id
FROM tblLOMMetadata m
WHERE m.theme_id = @theme_id AND m.lom_id = @lom_id AND m.manifesttag_id = @manifesttag_id
  AND (m.parent_id IN (SELECT p.id FROM tblLOMMetadata p WHERE p.lom_id = @category_lom_id)
       OR m.parent_id IN (SELECT c.id FROM tblLOMMetadata c
                          WHERE c.parent_id IN (SELECT p.id FROM tblLOMMetadata p WHERE p.lom_id = @category_lom_id)))
ORDER BY m.language_id
LIMIT 1;
