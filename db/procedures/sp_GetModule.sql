-- sp_GetModule @id or @module_id, @userId, @version: the module's own columns (the given version, else the current
-- one) with its item columns (title, titleForLearners, tag, itemType_id); no row if there is none.
SELECT m.id, m.version, m.mandator_id, m.timeRestrictionType, m.availableFromWeeks, m.availableToWeeks, m.availableFrom,
       m.availableTo, m.scoringMode, m.sortOrder, m.addItemScoreToModuleScore, m.participants, m.courseUnits, m.trainers,
       m.isCurriculum, m.target, m.showInAppointments, m.notificationEnabled, m.notificationStartWeeks,
       m.notificationEndWeeks, m.repeatNotificationInWeeks, m.availabilityNotificationEnabled,
       m.countAllTrainingTitlesForStatus, m.viewMode, m.learningPathBackgroundType, m.chat_id, i.title,
       ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.itemType_id, i.description,
       CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.item_id = m.id AND a.user_id = @userId) AS bit) AS isAssignedToUser
FROM tblModules m
LEFT JOIN vItemsCurrent i ON i.id = m.id
WHERE m.id = ifnull(@id, @module_id)
  AND ((@version IS NULL AND m.isTempVersion = 0
        AND m.version = (SELECT MAX(x.version) FROM tblModules x WHERE x.id = m.id AND x.isTempVersion = 0))
       OR m.version = @version);
