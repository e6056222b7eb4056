-- sp_GetReportParameterTypeParameters @reportParameterType_id, @parameter_id: the parameters of a parameter type's value query (or the one given) in their order, with their settings in the type
SELECT p.id, p.name, p.queryParameterName, p.type, p.typeName, p.query, tp.isRequired, tp.allowMultiSelect,
    tp.disableParameter, p.usedByCount, tp.defaultValue, tp.contextName, tp.widthPixels, tp.renderHint, tp.sortOrder
FROM tblReportParameterTypesReportParameters tp JOIN vReportParameters p ON p.id = tp.reportParameter_id
WHERE tp.reportParameterType_id = @reportParameterType_id AND (@parameter_id IS NULL OR p.id = @parameter_id)
ORDER BY tp.sortOrder;
