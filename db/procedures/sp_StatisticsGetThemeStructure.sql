-- sp_StatisticsGetThemeStructure @theme_id: the current course structure of the theme with its SCORM information, in
-- the order of the structure (the organisation first, parent_id NULL): ref_id (the identifier the SCOs' data carry),
-- title, trackable, masteryscore (NULL where the manifest gives none), isExercise, isExam, and the counters exercises
-- and exams (0) the statistics fill in.
SELECT s.theme_id, s.id, s.parent_id, s.identifier AS ref_id, s.title, s.trackable,
       CAST(CASE WHEN s.masteryscore > 0 THEN s.masteryscore END AS int) AS masteryscore,
       s.isExercise, s.isExam, CAST(0 AS int) AS exercises, CAST(0 AS int) AS exams
FROM tblThemeStructures s
WHERE s.theme_id = @theme_id AND s.isTempVersion = 0
ORDER BY s.sortOrder;
