-- sp_GetReportParameterSetValues @reportParameterSet_id: the parameter values of a parameter set
SELECT v.reportParameterSet_id, v.reportParameter_id, v.value, p.queryParameterName
FROM tblReportParameterSetValues v LEFT JOIN tblReportParameters p ON p.id = v.reportParameter_id
WHERE v.reportParameterSet_id = @reportParameterSet_id;
