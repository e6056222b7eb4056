-- sp_GetModulesWithTrainingsForUser @user_id, @mandator_id: the modules of a mandator that hold training titles or events the user has a booking status
-- in (a row per module and event: module_id, moduleTitle, training_id, title, startDate, endDate, statusCode), by module and start
SELECT mi.module_id, mo.title AS moduleTitle, s.training_id, i.title, t.trainingTitle_id, t.startDate, t.endDate, s.statusCode
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id
JOIN tblModuleItems mi ON mi.isTempVersion = 0 AND (mi.item_id = t.id OR mi.item_id = t.trainingTitle_id)
    AND mi.version = (SELECT MAX(x.version) FROM tblModuleItems x WHERE x.module_id = mi.module_id AND x.isTempVersion = 0)
JOIN vItemsCurrent mo ON mo.id = mi.module_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE s.user_id = @user_id AND mo.mandator_id = @mandator_id
ORDER BY mo.title, mi.module_id, t.startDate;
