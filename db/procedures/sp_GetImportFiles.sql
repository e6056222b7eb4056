-- sp_GetImportFiles: the files reports were imported from, for the filter of the report list
SELECT DISTINCT r.importedFromFileName FROM tblReports r
WHERE r.importedFromFileName IS NOT NULL AND r.importedFromFileName <> '' ORDER BY r.importedFromFileName;
