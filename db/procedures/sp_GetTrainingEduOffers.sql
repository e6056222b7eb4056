-- sp_GetTrainingEduOffers @training_id, @language_id: the education offers (current committed rows) of the language @language_id or of none that hold a module holding the event or its title, with that module (module_id, moduleTitle), by title
SELECT DISTINCT eo.id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.language_id, m.module_id, mi.title AS moduleTitle
FROM tblTrainings t
JOIN tblModuleItems x ON x.isTempVersion = 0 AND x.item_id IN (t.id, t.trainingTitle_id)
JOIN tblEduOfferModules m ON m.module_id = x.module_id AND m.isTempVersion = 0
JOIN tblEduOffers eo ON eo.id = m.eduOffer_id AND eo.isTempVersion = 0 AND eo.version = (SELECT MAX(v.version) FROM tblEduOffers v WHERE v.id = eo.id AND v.isTempVersion = 0)
JOIN vItemsCurrent i ON i.id = eo.id
LEFT JOIN vItemsCurrent mi ON mi.id = m.module_id
WHERE t.id = @training_id AND (i.language_id IS NULL OR i.language_id = @language_id)
ORDER BY i.title;
