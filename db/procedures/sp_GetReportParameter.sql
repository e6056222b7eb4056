-- sp_GetReportParameter @parameter_id: one report parameter with its type's name and query and its use count
SELECT p.id, p.mandator_id, p.isSystemParameter, p.name, p.queryParameterName, p.type, p.reportParameterType_id, p.typeName, p.query, p.usedByCount
FROM vReportParameters p WHERE p.id = @parameter_id;
