-- sp_FillMetaDataStructure @theme_id, @parent_id, @lom_id, @language_id, @data, @manifestIdentifier, @manifesttag_id,
-- @id (out): adds a LOM metadata value of the theme's manifest (under its parent section) for the manifest element
-- @manifestIdentifier; @id receives its id.
SELECT lower(newid()) AS [@id];

INSERT INTO tblLOMMetadata (id, theme_id, themestructure_id, parent_id, lom_id, language_id, data, ref_id, manifesttag_id)
VALUES (@id, @theme_id,
    (SELECT s.id FROM tblThemeStructures s WHERE s.theme_id = @theme_id AND s.identifier = @manifestIdentifier AND s.isTempVersion = 0 LIMIT 1),
    @parent_id, @lom_id, @language_id, @data, @manifestIdentifier, @manifesttag_id);

SELECT 0 AS [@RETURN_VALUE];
