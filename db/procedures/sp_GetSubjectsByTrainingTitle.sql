-- sp_GetSubjectsByTrainingTitle @trainingTitleId, @mainVersion: the subjects of a title (current object rows; the subject set is kept unversioned)
SELECT o.id, o.title, o.titleForLearners
FROM tblTrainingTitlesSubjects s JOIN tblObjects o ON o.id = s.subject_id
WHERE s.trainingTitle_id = @trainingTitleId
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id)
ORDER BY o.title;
