-- sp_ApplyParameterTypeForParameter @parameter_id, @parameterType_id: gives a report parameter its type (and the type's data type)
UPDATE tblReportParameters SET reportParameterType_id = @parameterType_id,
    type = ifnull((SELECT t.type FROM tblReportParameterTypes t WHERE t.id = @parameterType_id), type)
WHERE id = @parameter_id;
