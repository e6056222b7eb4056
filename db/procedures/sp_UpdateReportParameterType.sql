-- sp_UpdateReportParameterType @reportParameterType_id, @mandator_id, @isSystemParameterType, @name, @datatype, @query, @report_id, @dataValueField, @dataTextField: creates (no @reportParameterType_id) or changes a report parameter type: its data type (ParameterType's name), the query of its values or the report that gives them, with their value and text columns; the parameters of that type follow its data type
SELECT ifnull(@reportParameterType_id, newid()) AS [@reportParameterType_id];
SELECT dbo.fn_GetReportParameterTypeNo(@datatype) AS [@typeNo];
UPDATE tblReportParameterTypes SET mandator_id = @mandator_id, isSystemParameterType = ifnull(@isSystemParameterType, 0), name = @name,
    type = @typeNo, query = @query, report_id = @report_id, dataValueField = @dataValueField, dataTextField = @dataTextField
WHERE id = @reportParameterType_id;
INSERT INTO tblReportParameterTypes (id, mandator_id, isSystemParameterType, name, type, query, report_id, dataValueField, dataTextField)
SELECT @reportParameterType_id, @mandator_id, ifnull(@isSystemParameterType, 0), @name, @typeNo, @query, @report_id, @dataValueField, @dataTextField
WHERE NOT EXISTS (SELECT 1 FROM tblReportParameterTypes WHERE id = @reportParameterType_id);
UPDATE tblReportParameters SET type = @typeNo WHERE reportParameterType_id = @reportParameterType_id;
