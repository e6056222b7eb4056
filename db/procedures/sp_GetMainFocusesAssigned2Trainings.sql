-- sp_GetMainFocusesAssigned2Trainings @trainingTitle_id: the main focuses that events of the title are assigned to, with the number of those events (trainingEvents)
SELECT o.id AS mainFocus_id, o.title, o.titleForLearners, CAST(COUNT(t.id) AS int) AS trainingEvents
FROM tblTrainings t JOIN tblObjects o ON o.id = t.mainFocus_id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
WHERE t.trainingTitle_id = @trainingTitle_id
GROUP BY o.id, o.title, o.titleForLearners
ORDER BY o.title;
