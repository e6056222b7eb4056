-- sp_GetReportParameters @report_id, @parameter_id: the parameters of a report (or the one given) in their order, with their settings in the report
SELECT p.id, p.name, p.queryParameterName, p.type, p.typeName, p.query, rp.isRequired, rp.allowMultiSelect,
    0 AS disableParameter, p.usedByCount, rp.defaultValue, rp.contextName, rp.widthPixels, rp.renderHint, rp.sortOrder
FROM tblReportsReportParameters rp JOIN vReportParameters p ON p.id = rp.reportParameter_id
WHERE rp.report_id = @report_id AND (@parameter_id IS NULL OR p.id = @parameter_id)
ORDER BY rp.sortOrder;
