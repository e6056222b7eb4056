-- sp_GetReportParameterSetMultiValues @reportParameterSet_id, @reportParameter_id: the values of a multi select parameter in a parameter set
SELECT value FROM tblReportParameterSetValues
WHERE reportParameterSet_id = @reportParameterSet_id AND reportParameter_id = @reportParameter_id ORDER BY value;
