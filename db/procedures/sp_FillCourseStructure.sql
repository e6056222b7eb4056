-- sp_FillCourseStructure @theme_id, @parent_id, @title, @identifier, @visible, @href, @trackable, @id (out): adds an
-- element of the manifest's organization to the theme's course structure, last among its siblings; @id receives its id.
SELECT lower(newid()) AS [@id];

INSERT INTO tblThemeStructures (id, theme_id, version, isTempVersion, parent_id, title, identifier, visible, href,
    sortOrder, trackable)
VALUES (@id, @theme_id,
    ifnull((SELECT MAX(version) FROM tblThemeStructures WHERE theme_id = @theme_id AND isTempVersion = 0), 1), 0,
    @parent_id, @title, @identifier, ifnull(@visible, 1), @href,
    (SELECT COUNT(*) FROM tblThemeStructures WHERE theme_id = @theme_id AND isTempVersion = 0
       AND ifnull(parent_id, '') = ifnull(@parent_id, '')) + 1,
    ifnull(@trackable, 0));

SELECT 0 AS [@RETURN_VALUE];
