-- sp_ChangeReport @report_id, @mandator_id, @mandatorMode, @mandatorName, @codekey, @name, @description, @parameters, @commandType_id, @command, @exportHandler, @adminControl, @extraParams, @format_id, @exportMultipleTablesToSheets, @current_user_id, @modifiedDateOverride, @datesWithTime, @categoryCodekey, @isUsedByMenu, @isStandard, @isImport, @importedFromFileName: changes a report; 1 when there is no such report
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblReports WHERE id = @report_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
UPDATE tblReports SET mandator_id = @mandator_id, mandatorMode = ifnull(@mandatorMode, 0), mandatorName = @mandatorName, codekey = @codekey,
    name = @name, description = @description, parameters = @parameters, commandType_id = ifnull(@commandType_id, 0), command = @command,
    exportHandler = @exportHandler, adminControl = @adminControl, extraParams = @extraParams, format_id = ifnull(@format_id, 0),
    exportMultipleTablesToSheets = ifnull(@exportMultipleTablesToSheets, 0), datesWithTime = ifnull(@datesWithTime, 0),
    categoryCodekey = @categoryCodekey, isUsedByMenu = ifnull(@isUsedByMenu, 0), isStandard = ifnull(@isStandard, 0),
    isImport = ifnull(@isImport, 0), importedFromFileName = ifnull(@importedFromFileName, importedFromFileName),
    modified = ifnull(@modifiedDateOverride, getdate()), modifiedBy = @current_user_id
WHERE id = @report_id;
