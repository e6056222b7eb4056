-- sp_GetReportParameterType @reportParameterType_id: one report parameter type (typeName and type as a parameter row names them) with the count of parameters of it
SELECT t.id, t.mandator_id, t.isSystemParameterType, t.name, t.name AS typeName, t.type, t.query, t.report_id, t.dataValueField, t.dataTextField,
    (SELECT count(*) FROM tblReportParameters p WHERE p.reportParameterType_id = t.id) AS usedByCount
FROM tblReportParameterTypes t WHERE t.id = @reportParameterType_id;
