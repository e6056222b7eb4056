-- sp_SelectTrainingAgendaSubjectContentMappingByTrainingTitle @trainingTitle_id: the agenda contents assigned to the subjects of a training title (by the
-- title's mandator), with the titles of subject and content: subject_id, subjectTitle, content_id, contentTitle, isScorable, mandator_id
SELECT m.subject_id, so.title AS subjectTitle, m.content_id, co.title AS contentTitle, c.isScorable, m.mandator_id
FROM tblTrainingTitles tt JOIN tblTrainingTitlesSubjects ts ON ts.trainingTitle_id = tt.id
JOIN tblTrainingAgendaSubjectContents m ON m.subject_id = ts.subject_id AND m.mandator_id = tt.mandator_id
LEFT JOIN tblTrainingAgendaContents c ON c.id = m.content_id
LEFT JOIN tblObjects so ON so.id = m.subject_id AND so.isTempVersion = 0
    AND so.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = so.id AND x.isTempVersion = 0)
LEFT JOIN tblObjects co ON co.id = m.content_id AND co.isTempVersion = 0
    AND co.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = co.id AND x.isTempVersion = 0)
WHERE tt.id = @trainingTitle_id AND co.deleted IS NULL
ORDER BY so.title, co.title;
