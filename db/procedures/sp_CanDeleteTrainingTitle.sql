-- sp_CanDeleteTrainingTitle @trainingTitle_Id: return status 0 if the title may be deleted; 1 if it has events, 2 if a module holds it, 3 if there is no such title
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM tblTrainingTitles WHERE id = @trainingTitle_Id) THEN 3
    WHEN EXISTS (SELECT 1 FROM tblTrainings WHERE trainingTitle_id = @trainingTitle_Id) THEN 1
    WHEN EXISTS (SELECT 1 FROM tblModuleItems WHERE item_id = @trainingTitle_Id) THEN 2
    ELSE 0 END AS [@RETURN_VALUE];
