-- sp_GetAllReportParameters @mandator_id, @parameter_id: the report parameters the mandator may use (its own and the system parameters), or the one given of them, by name
SELECT p.id, p.mandator_id, p.isSystemParameter, p.name, p.queryParameterName, p.type, p.reportParameterType_id, p.typeName, p.query, p.usedByCount
FROM vReportParameters p
WHERE (p.mandator_id = @mandator_id OR p.mandator_id IS NULL OR p.isSystemParameter = 1)
  AND (@parameter_id IS NULL OR p.id = @parameter_id)
ORDER BY p.name, p.queryParameterName;
