-- sp_StatisticsGetExtendedCourseStructureForUser @uidCourse, @intUserID: the course structure of the theme (its current committed version) with the user's SCORM data of each SCO (tblSCORMData by RefID = identifier): lesson status, score, total time, when it was last written
SELECT s.id, s.parent_id, s.title, s.identifier, s.sortOrder, s.visible, s.trackable, s.masteryscore, s.isExam, s.isExercise,
    (SELECT d.Data FROM tblSCORMData d WHERE d.UserId = @intUserID AND d.theme_id = s.theme_id AND d.RefID = s.identifier AND d.VariableName = 'cmi.core.lesson_status') AS lessonStatus,
    (SELECT d.Data FROM tblSCORMData d WHERE d.UserId = @intUserID AND d.theme_id = s.theme_id AND d.RefID = s.identifier AND d.VariableName = 'cmi.core.score.raw') AS score,
    (SELECT d.Data FROM tblSCORMData d WHERE d.UserId = @intUserID AND d.theme_id = s.theme_id AND d.RefID = s.identifier AND d.VariableName = 'cmi.core.total_time') AS totalTime,
    (SELECT CAST(max(d.TimeStamp) AS datetime) FROM tblSCORMData d WHERE d.UserId = @intUserID AND d.theme_id = s.theme_id AND d.RefID = s.identifier) AS lastAccess
FROM tblThemeStructures s
WHERE s.theme_id = @uidCourse AND s.isTempVersion = 0
  AND s.version = (SELECT max(version) FROM tblThemes WHERE id = @uidCourse AND isTempVersion = 0)
ORDER BY s.sortOrder;
