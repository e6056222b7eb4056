-- sp_GetMainFocusesAssigned2TrainingTitles: the main focuses that training titles are assigned to, each with the number of those titles (trainingTitles)
SELECT o.id AS mainFocus_id, o.mandator_id, o.title, o.titleForLearners, CAST(COUNT(m.trainingTitle_id) AS int) AS trainingTitles
FROM tblTrainingTitlesMainFocuses m JOIN tblObjects o ON o.id = m.mainFocus_id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
GROUP BY o.id, o.mandator_id, o.title, o.titleForLearners
ORDER BY o.title;
