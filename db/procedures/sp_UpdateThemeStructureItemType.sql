-- sp_UpdateThemeStructureItemType @theme_id, @identifier, @isExam, @isExercise: marks the element of the theme's course
-- structure as exam or exercise.
UPDATE tblThemeStructures SET isExam = ifnull(@isExam, 0), isExercise = ifnull(@isExercise, 0)
WHERE theme_id = @theme_id AND identifier = @identifier;

SELECT 0 AS [@RETURN_VALUE];
