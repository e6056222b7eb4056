-- sp_UpdateCourseStructure @theme_id, @identifier, @masteryscore: sets the mastery score of the element of the theme's
-- course structure with that identifier; return status 1 if the theme has no such element.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblThemeStructures WHERE theme_id = @theme_id AND identifier = @identifier)
            THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tblThemeStructures SET masteryscore = ifnull(@masteryscore, 0)
WHERE theme_id = @theme_id AND identifier = @identifier;
