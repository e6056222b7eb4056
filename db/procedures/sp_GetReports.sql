-- sp_GetReports @mandator_id, @user_id, @keyword, @importedFromFileName, @category_id, @isStandard, @specificToMandator, @isUsedByMenu, @resultFormat, @changedSinceImport, @recordsPerPage, @cursorPos, @orderBy, @sortOrder, @recordsInDatabase OUTPUT: one page of the reports of the mandator (its own and those shared with it, see fn_IsReportForMandator) that the user’s role may run (a role runs the reports of the roles below it too), filtered and sorted (@orderBy: name, codekey, created, category, importedfromfilename, mandatorname; @sortOrder 1 ascending, 2 descending)
DROP TABLE IF EXISTS temp.reportsFound;
CREATE TEMP TABLE reportsFound AS
SELECT r.rowid AS rid
FROM tblReports r
WHERE fn_IsReportForMandator(r.id, r.mandator_id, r.mandatorMode, @mandator_id) = 1
  AND (NOT EXISTS (SELECT 1 FROM tblReportsRoles rr WHERE rr.report_id = r.id)
       OR EXISTS (SELECT 1 FROM tblReportsRoles rr JOIN tableUsers u ON u.securityId >= rr.role_id WHERE rr.report_id = r.id AND u.intUserCn = @user_id))
  AND (@keyword IS NULL OR r.name LIKE @keyword OR r.codekey LIKE @keyword OR r.description LIKE @keyword)
  AND (@importedFromFileName IS NULL OR r.importedFromFileName LIKE @importedFromFileName)
  AND (@category_id IS NULL OR r.categoryCodekey = (SELECT codekey FROM tblReportCategories WHERE id = @category_id))
  AND (@isStandard IS NULL OR r.isStandard = @isStandard) AND (@isUsedByMenu IS NULL OR r.isUsedByMenu = @isUsedByMenu)
  AND (@specificToMandator IS NULL OR r.mandatorName = @specificToMandator)
  AND (@resultFormat IS NULL OR r.format_id = @resultFormat)
  AND (@changedSinceImport IS NULL OR (r.isImport = 1 AND r.modified IS NOT NULL) = (@changedSinceImport = 1));

SELECT count(*) AS [@recordsInDatabase] FROM temp.reportsFound;

SELECT r.id, r.mandator_id, r.mandatorMode, r.mandatorName, r.codekey, r.name, r.description, r.commandType_id, r.format_id,
    r.categoryCodekey, r.isUsedByMenu, r.isStandard, r.isImport, r.importedFromFileName, r.created, r.modified,
    ifnull(mu.firstname || ' ' || mu.lastname, cu.firstname || ' ' || cu.lastname) AS lastModifiedBy
FROM tblReports r
LEFT JOIN tableUsers cu ON cu.intUserCn = r.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = r.modifiedBy
WHERE r.rowid IN (SELECT rid FROM temp.reportsFound)
ORDER BY CASE WHEN ifnull(@sortOrder, 1) = 1 THEN CASE ifnull(@orderBy, 'name') WHEN 'codekey' THEN r.codekey WHEN 'created' THEN r.created
        WHEN 'category' THEN r.categoryCodekey WHEN 'importedfromfilename' THEN r.importedFromFileName WHEN 'mandatorname' THEN r.mandatorName ELSE r.name END END ASC,
    CASE WHEN @sortOrder = 2 THEN CASE ifnull(@orderBy, 'name') WHEN 'codekey' THEN r.codekey WHEN 'created' THEN r.created
        WHEN 'category' THEN r.categoryCodekey WHEN 'importedfromfilename' THEN r.importedFromFileName WHEN 'mandatorname' THEN r.mandatorName ELSE r.name END END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 0);

DROP TABLE temp.reportsFound;
