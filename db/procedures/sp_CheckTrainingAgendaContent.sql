-- sp_CheckTrainingAgendaContent @contentId: how often an agenda content is in use (a scalar; 0: not at all): agenda entries of events, subjects it is
-- assigned to, and learning targets assigned to it
SELECT CAST((SELECT COUNT(*) FROM tblTrainingAgendaDayEntries WHERE content_id = @contentId)
    + (SELECT COUNT(*) FROM tblTrainingAgendaSubjectContents WHERE content_id = @contentId)
    + (SELECT COUNT(*) FROM tblTrainingAgendaContentLearningTargets WHERE content_id = @contentId) AS int) AS assignments;
