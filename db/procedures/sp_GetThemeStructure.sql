-- sp_GetThemeStructure @theme_id: the current course structure of the theme (its elements in their order).
SELECT s.id, s.version, s.theme_id, s.parent_id, s.title, s.identifier, s.visible, s.href, s.sortOrder,
       s.countVisibleChildren, s.trackable, s.masteryscore, s.isExam, s.isExercise
FROM tblThemeStructures s
WHERE s.theme_id = @theme_id AND s.isTempVersion = 0
ORDER BY s.sortOrder;
