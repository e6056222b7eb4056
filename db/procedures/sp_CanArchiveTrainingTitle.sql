-- sp_CanArchiveTrainingTitle @trainingTitle_Id: return status 1 if the title may be archived (it is not archived and has no events to come that are not cancelled, as sp_ArchiveTrainingTitle checks), else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainingTitles tt WHERE tt.id = @trainingTitle_Id AND tt.isArchived = 0)
    AND NOT EXISTS (SELECT 1 FROM tblTrainings t WHERE t.trainingTitle_id = @trainingTitle_Id AND t.isCancelled = 0 AND t.startDate > getdate())
    THEN 1 ELSE 0 END AS [@RETURN_VALUE];
