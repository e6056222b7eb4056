-- sp_DeleteTrainingAgendaLearningTargetRelationships @learningTargetId: removes what ties a learning target to its skill and to agenda contents (before
-- the learning target is deleted)
DELETE FROM tblTrainingAgendaContentLearningTargets WHERE learningTarget_id = @learningTargetId;
DELETE FROM tblTrainingAgendaLearningTargetSkills WHERE learningTarget_id = @learningTargetId;
