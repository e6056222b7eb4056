-- sp_DeleteReportParameterTypePhysical @reportParameterType_id: deletes a report parameter type that no parameter has, with the assignment of its query's parameters; 1 (nothing deleted) while it is in use
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblReportParameters WHERE reportParameterType_id = @reportParameterType_id) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
DELETE FROM tblReportParameterTypesReportParameters WHERE reportParameterType_id = @reportParameterType_id AND @RETURN_VALUE = 0;
DELETE FROM tblReportParameterTypes WHERE id = @reportParameterType_id AND @RETURN_VALUE = 0;
