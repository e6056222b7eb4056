-- sp_CanChangeTrainingTitleGlobalRight @trainingTitle_Id: return status 1 if the global right of the title may be changed: neither the title nor one of its events is held by a module (whose authors rely on reading them); else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.isTempVersion = 0
        AND (mi.item_id = @trainingTitle_Id OR mi.item_id IN (SELECT t.id FROM tblTrainings t WHERE t.trainingTitle_id = @trainingTitle_Id)))
    THEN 0 ELSE 1 END AS [@RETURN_VALUE];
