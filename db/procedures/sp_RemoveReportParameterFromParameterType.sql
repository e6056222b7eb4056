-- sp_RemoveReportParameterFromParameterType @reportParameterType_id, @reportParameter_id: takes the parameter (all parameters when none is given) from a parameter type
DELETE FROM tblReportParameterTypesReportParameters
WHERE reportParameterType_id = @reportParameterType_id AND (@reportParameter_id IS NULL OR reportParameter_id = @reportParameter_id);
