-- sp_ApplyReportParameterToParameterType @reportParameterType_id, @sortOrder, @isRequired, @reportParameter_id: assigns a parameter to a parameter type's value query (at the end when no @sortOrder is given)
DELETE FROM tblReportParameterTypesReportParameters WHERE reportParameterType_id = @reportParameterType_id AND reportParameter_id = @reportParameter_id;
INSERT INTO tblReportParameterTypesReportParameters (reportParameterType_id, reportParameter_id, sortOrder, isRequired)
SELECT @reportParameterType_id, @reportParameter_id,
    ifnull(@sortOrder, (SELECT ifnull(max(sortOrder), -1) + 1 FROM tblReportParameterTypesReportParameters WHERE reportParameterType_id = @reportParameterType_id)),
    ifnull(@isRequired, 0)
WHERE EXISTS (SELECT 1 FROM tblReportParameterTypes WHERE id = @reportParameterType_id)
  AND EXISTS (SELECT 1 FROM tblReportParameters WHERE id = @reportParameter_id);
