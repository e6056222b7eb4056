-- sp_UpdateTrainingAgendaSubjectContentMapping @subjectId, @relatedContents, @mandatorId: sets the agenda contents the mandator assigns to a subject
DELETE FROM tblTrainingAgendaSubjectContents WHERE subject_id = @subjectId AND mandator_id = @mandatorId
    AND content_id NOT IN (SELECT id FROM @relatedContents);
INSERT OR IGNORE INTO tblTrainingAgendaSubjectContents (subject_id, content_id, mandator_id) SELECT @subjectId, id, @mandatorId FROM @relatedContents;
