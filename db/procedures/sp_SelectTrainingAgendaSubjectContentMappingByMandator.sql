-- sp_SelectTrainingAgendaSubjectContentMappingByMandator @mandatorId: the agenda contents each subject is assigned to by a mandator (NULL: by all
-- mandators, each subject and content once, with the first mandator that assigned it); subject_id, content_id, mandator_id
SELECT m.subject_id, m.content_id, MIN(m.mandator_id) AS mandator_id
FROM tblTrainingAgendaSubjectContents m
WHERE @mandatorId IS NULL OR m.mandator_id = @mandatorId
GROUP BY m.subject_id, m.content_id
ORDER BY m.subject_id, m.content_id;
