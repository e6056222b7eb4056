-- sp_GetAllReportParameterTypes @mandator_id: the report parameter types the mandator may use (its own and the system types), by name, with the count of parameters of each
SELECT t.id, t.mandator_id, t.isSystemParameterType, t.name, t.type, t.query, t.report_id, t.dataValueField, t.dataTextField,
    (SELECT count(*) FROM tblReportParameters p WHERE p.reportParameterType_id = t.id) AS usedByCount
FROM tblReportParameterTypes t
WHERE t.mandator_id = @mandator_id OR t.mandator_id IS NULL OR t.isSystemParameterType = 1
ORDER BY t.name;
