-- sp_GetTheme @id, @current_user_id, @version: the theme (the given version, else the current one) with its item
-- columns, the manifest's title and author from its metadata, who imported it, and whether its course structure holds
-- exercises or exams.
SELECT t.id, t.version, t.mandator_id, t.url, t.published AS ThemePublished, t.importedDate, t.displayInEducationOffer_old,
       t.isExercise, t.themeViewerOptions, t.themeVersion, t.keepScormDataDays, t.calcStatusIncludeCompleted,
       t.calcStatusIncludeExercises, t.calcStatusIncludeExams, t.calcStatusUseBestValues, t.statusThreshold,
       t.manifest_id, t.player_id, t.importPath, t.importedBy_user_id,
       trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS importedBy, t.targetDevice,
       t.learningObjective, t.learningDuration, t.themeWidth, t.themeHeight, t.doPseudonymiseScormData,
       t.updateNotificationMailsending, t.updateNotificationText, t.childCount, i.title, i.tag, i.description,
       ifnull((SELECT m.data FROM tblLOMMetadata m JOIN tblLOMs l ON l.id = m.lom_id
               WHERE m.theme_id = t.id AND l.name = 'title' ORDER BY m.language_id LIMIT 1), i.title) AS ThemeManifestTitle,
       ifnull((SELECT m.data FROM tblLOMMetadata m JOIN tblLOMs l ON l.id = m.lom_id
               WHERE m.theme_id = t.id AND l.name IN ('author', 'vcard') ORDER BY m.language_id LIMIT 1), '') AS ThemeAuthorName,
       CAST(EXISTS (SELECT 1 FROM tblThemeStructures s WHERE s.theme_id = t.id AND s.isExercise = 1 AND s.isTempVersion = 0) AS int) AS excercisesAvailable,
       CAST(EXISTS (SELECT 1 FROM tblThemeStructures s WHERE s.theme_id = t.id AND s.isExam = 1 AND s.isTempVersion = 0) AS int) AS examsAvailable,
       CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.item_id = t.id AND a.user_id = @current_user_id) AS bit) AS isAssignedToUser
FROM tblThemes t
LEFT JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN tableUsers u ON u.intUserCn = t.importedBy_user_id
WHERE t.id = @id
  AND ((@version IS NULL AND t.isTempVersion = 0
        AND t.version = (SELECT MAX(x.version) FROM tblThemes x WHERE x.id = t.id AND x.isTempVersion = 0))
       OR t.version = @version);
