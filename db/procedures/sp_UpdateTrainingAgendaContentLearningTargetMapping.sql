-- sp_UpdateTrainingAgendaContentLearningTargetMapping @contentLearningTargets, @mandatorId: sets the mandator's learning target of each agenda content
-- (pairs key: content, value: learning target); the mandator's mappings of other contents are removed
DELETE FROM tblTrainingAgendaContentLearningTargets WHERE mandator_id = @mandatorId AND content_id NOT IN (SELECT "key" FROM @contentLearningTargets);
INSERT INTO tblTrainingAgendaContentLearningTargets (content_id, mandator_id, learningTarget_id)
SELECT "key", @mandatorId, "value" FROM @contentLearningTargets WHERE true
ON CONFLICT (content_id, mandator_id) DO UPDATE SET learningTarget_id = excluded.learningTarget_id;
