-- sp_CreateReport @report_id, @mandator_id, @mandatorMode, @mandatorName, @codekey, @name, @description, @parameters, @commandType_id, @command, @exportHandler, @adminControl, @extraParams, @format_id, @exportMultipleTablesToSheets, @current_user_id, @createdDateOverride, @datesWithTime, @categoryCodekey, @isUsedByMenu, @isStandard, @isImport, @importedFromFileName: creates a report; 2 when its id is in use
SET @report_id = ifnull(@report_id, newid());
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblReports WHERE id = @report_id) THEN 2 ELSE 0 END AS [@RETURN_VALUE];
INSERT INTO tblReports (id, mandator_id, mandatorMode, mandatorName, codekey, name, description, parameters, commandType_id, command,
    exportHandler, adminControl, extraParams, format_id, exportMultipleTablesToSheets, datesWithTime, categoryCodekey, isUsedByMenu,
    isStandard, isImport, importedFromFileName, created, createdBy)
SELECT @report_id, @mandator_id, ifnull(@mandatorMode, 0), @mandatorName, @codekey, @name, @description, @parameters, ifnull(@commandType_id, 0), @command,
    @exportHandler, @adminControl, @extraParams, ifnull(@format_id, 0), ifnull(@exportMultipleTablesToSheets, 0), ifnull(@datesWithTime, 0), @categoryCodekey,
    ifnull(@isUsedByMenu, 0), ifnull(@isStandard, 0), ifnull(@isImport, 0), @importedFromFileName, ifnull(@createdDateOverride, getdate()), @current_user_id
WHERE @RETURN_VALUE = 0;
