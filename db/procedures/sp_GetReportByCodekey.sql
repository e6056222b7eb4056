-- sp_GetReportByCodekey @codekey, @mandator_id: the report of that codekey: the mandator’s own first, else one shared with it (see fn_IsReportForMandator), else any when no mandator is given
SELECT r.id, r.mandator_id, r.mandatorMode, r.mandatorName, r.codekey, r.name, r.description, r.parameters, r.commandType_id,
    r.command, r.exportHandler, r.adminControl, r.extraParams, r.format_id, r.exportMultipleTablesToSheets, r.datesWithTime,
    r.categoryCodekey, r.isUsedByMenu, r.isStandard, r.isImport, r.importedFromFileName, r.created, r.createdBy, r.modified, r.modifiedBy
FROM tblReports r
WHERE r.codekey = @codekey AND (@mandator_id IS NULL OR fn_IsReportForMandator(r.id, r.mandator_id, r.mandatorMode, @mandator_id) = 1)
ORDER BY CASE WHEN r.mandator_id = @mandator_id THEN 0 ELSE 1 END
LIMIT 1;
