-- sp_DeleteTrainingAgendaSubjectRelationships @subjectId: removes what ties a subject to agenda contents and training titles (before the subject is deleted)
DELETE FROM tblTrainingAgendaSubjectContents WHERE subject_id = @subjectId;
DELETE FROM tblTrainingTitlesSubjects WHERE subject_id = @subjectId;
