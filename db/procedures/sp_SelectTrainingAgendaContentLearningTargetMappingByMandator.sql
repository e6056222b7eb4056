-- sp_SelectTrainingAgendaContentLearningTargetMappingByMandator @mandatorId: the learning target assigned to each agenda content by a mandator (NULL: by all
-- mandators; a content once, the mapping of its own mandator first); content_id, learningTarget_id, mandator_id
SELECT m.content_id, m.learningTarget_id, m.mandator_id
FROM tblTrainingAgendaContentLearningTargets m
WHERE (@mandatorId IS NULL OR m.mandator_id = @mandatorId)
    AND m.mandator_id = (SELECT m2.mandator_id FROM tblTrainingAgendaContentLearningTargets m2 LEFT JOIN tblObjects o ON o.id = m2.content_id
        WHERE m2.content_id = m.content_id AND (@mandatorId IS NULL OR m2.mandator_id = @mandatorId)
        ORDER BY CASE WHEN m2.mandator_id = o.mandator_id THEN 0 ELSE 1 END, m2.mandator_id LIMIT 1)
ORDER BY m.content_id;
