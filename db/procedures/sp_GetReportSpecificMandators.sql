-- sp_GetReportSpecificMandators: the mandator names that reports are specific to (their mandatorName), for the filter of the report list
SELECT DISTINCT r.mandatorName FROM tblReports r WHERE r.mandatorName IS NOT NULL AND r.mandatorName <> '' ORDER BY r.mandatorName;
