-- sp_CreateThemeStructureTempVersion @theme_id, @version (in/out): copies the theme's current course structure into a
-- new temporary version (sp_CommitVersion puts it in place of the current one); @version receives it.
SELECT ifnull((SELECT MAX(version) FROM tblThemeStructures WHERE theme_id = @theme_id), 0) + 1 AS [@version];

INSERT INTO tblThemeStructures (id, theme_id, version, isTempVersion, parent_id, title, identifier, visible, href,
    sortOrder, countVisibleChildren, trackable, masteryscore, isExam, isExercise)
SELECT id, theme_id, @version, 1, parent_id, title, identifier, visible, href, sortOrder, countVisibleChildren,
       trackable, masteryscore, isExam, isExercise
FROM tblThemeStructures
WHERE theme_id = @theme_id AND isTempVersion = 0;

SELECT 0 AS [@RETURN_VALUE];
