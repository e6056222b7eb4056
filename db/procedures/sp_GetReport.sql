-- sp_GetReport @report_id: a report’s definition
SELECT r.id, r.mandator_id, r.mandatorMode, r.mandatorName, r.codekey, r.name, r.description, r.parameters, r.commandType_id,
    r.command, r.exportHandler, r.adminControl, r.extraParams, r.format_id, r.exportMultipleTablesToSheets, r.datesWithTime,
    r.categoryCodekey, r.isUsedByMenu, r.isStandard, r.isImport, r.importedFromFileName, r.created, r.createdBy, r.modified, r.modifiedBy
FROM tblReports r WHERE r.id = @report_id;
