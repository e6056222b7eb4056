-- sp_CreateTrainingAgendaLearningTargetAndSkillRelationship @learningTargetId, @skillId: the skill a learning target trains (one per learning target)
INSERT OR REPLACE INTO tblTrainingAgendaLearningTargetSkills (learningTarget_id, skill_id) VALUES (@learningTargetId, @skillId);
