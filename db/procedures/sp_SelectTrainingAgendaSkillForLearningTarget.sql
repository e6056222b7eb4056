-- sp_SelectTrainingAgendaSkillForLearningTarget @learningTargetId: the skill (current object row) a learning target trains
SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.description
FROM tblTrainingAgendaLearningTargetSkills ls JOIN tblObjects o ON o.id = ls.skill_id
WHERE ls.learningTarget_id = @learningTargetId AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id);
