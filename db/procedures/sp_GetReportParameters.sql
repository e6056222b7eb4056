-- sp_GetReportParameters @report_id, @parameter_id: the parameters of a report (or the one given) in their order
SELECT p.id, p.name, p.queryParameterName, p.type, NULL AS typeName, NULL AS query, rp.isRequired, rp.allowMultiSelect,
    0 AS disableParameter, (SELECT count(*) FROM tblReportsReportParameters u WHERE u.reportParameter_id = p.id) AS usedByCount,
    rp.defaultValue, rp.sortOrder
FROM tblReportsReportParameters rp JOIN tblReportParameters p ON p.id = rp.reportParameter_id
WHERE rp.report_id = @report_id AND (@parameter_id IS NULL OR p.id = @parameter_id)
ORDER BY rp.sortOrder;
