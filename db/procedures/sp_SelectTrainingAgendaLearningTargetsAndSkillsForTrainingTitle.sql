-- sp_SelectTrainingAgendaLearningTargetsAndSkillsForTrainingTitle @trainingTitleId: for each agenda content of the subjects of a training title (by the
-- title's mandator) the learning target the mandator assigned to it and that target's skill: content_id, learningTargetTitle, skillTitle (each content once)
SELECT DISTINCT m.content_id, lt.title AS learningTargetTitle, sk.title AS skillTitle
FROM tblTrainingTitles tt JOIN tblTrainingTitlesSubjects ts ON ts.trainingTitle_id = tt.id
JOIN tblTrainingAgendaSubjectContents m ON m.subject_id = ts.subject_id AND m.mandator_id = tt.mandator_id
JOIN tblTrainingAgendaContentLearningTargets cl ON cl.content_id = m.content_id AND cl.mandator_id = tt.mandator_id
JOIN tblObjects lt ON lt.id = cl.learningTarget_id AND lt.isTempVersion = 0
    AND lt.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = lt.id AND x.isTempVersion = 0)
LEFT JOIN tblTrainingAgendaLearningTargetSkills ls ON ls.learningTarget_id = cl.learningTarget_id
LEFT JOIN tblObjects sk ON sk.id = ls.skill_id AND sk.isTempVersion = 0
    AND sk.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = sk.id AND x.isTempVersion = 0)
WHERE tt.id = @trainingTitleId AND lt.deleted IS NULL
ORDER BY m.content_id;
