-- sp_DeleteTrainingAgendaContentRelationships @contentId: removes what ties an agenda content to subjects and learning targets (before the content is deleted)
DELETE FROM tblTrainingAgendaSubjectContents WHERE content_id = @contentId;
DELETE FROM tblTrainingAgendaContentLearningTargets WHERE content_id = @contentId;
