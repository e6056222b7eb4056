-- sp_GetSubjectsByTrainingTitle @trainingTitleId, @mainVersion: the subjects of a title (the subject set is kept unversioned), each
-- subject's object row as it was when the title's main version @mainVersion was made (its latest version created by
-- then; NULL: the current row)
SELECT o.id, o.title, o.titleForLearners
FROM tblTrainingTitlesSubjects s JOIN tblObjects o ON o.id = s.subject_id
WHERE s.trainingTitle_id = @trainingTitleId AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0
        AND (@mainVersion IS NULL OR ifnull(x.created, '') <= (SELECT MAX(ifnull(ti.versionCreated, ti.created)) FROM tblItems ti
                                                                WHERE ti.id = @trainingTitleId AND ti.mainVersion = @mainVersion)))
ORDER BY o.title;
