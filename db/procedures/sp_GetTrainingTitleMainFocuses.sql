-- sp_GetTrainingTitleMainFocuses @trainingTitle_id: the main focuses of a title (current object rows)
SELECT o.id, o.title, o.titleForLearners, o.description
FROM tblTrainingTitlesMainFocuses f JOIN tblObjects o ON o.id = f.mainFocus_id
WHERE f.trainingTitle_id = @trainingTitle_id
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id)
ORDER BY o.title;
