-- sp_ApplyReportParameterToReport @report_id, @sortOrder, @isRequired, @reportParameter_id, @queryParameterName, @name, @type: assigns a parameter to a report; a parameter named only by its query name and type (ParameterType’s name) is taken from the report’s mandator’s parameters or created
SELECT dbo.fn_GetReportParameterTypeNo(@type) AS [@typeNo];
SELECT ifnull(@reportParameter_id, (SELECT p.id FROM tblReportParameters p
    WHERE p.queryParameterName = @queryParameterName AND p.type = @typeNo
      AND (p.mandator_id IS NULL OR p.mandator_id = (SELECT mandator_id FROM tblReports WHERE id = @report_id)) LIMIT 1)) AS [@reportParameter_id];
SET @newParameter = CASE WHEN @reportParameter_id IS NULL THEN newid() END;
INSERT INTO tblReportParameters (id, mandator_id, isSystemParameter, name, queryParameterName, type)
SELECT @newParameter, (SELECT mandator_id FROM tblReports WHERE id = @report_id), 0, ifnull(@name, substr(@queryParameterName, 2)), @queryParameterName, @typeNo
WHERE @newParameter IS NOT NULL;
SET @reportParameter_id = ifnull(@reportParameter_id, @newParameter);
DELETE FROM tblReportsReportParameters WHERE report_id = @report_id AND reportParameter_id = @reportParameter_id;
INSERT INTO tblReportsReportParameters (report_id, reportParameter_id, sortOrder, isRequired)
SELECT @report_id, @reportParameter_id,
    ifnull(@sortOrder, (SELECT ifnull(max(sortOrder), -1) + 1 FROM tblReportsReportParameters WHERE report_id = @report_id)), ifnull(@isRequired, 0)
WHERE EXISTS (SELECT 1 FROM tblReports WHERE id = @report_id);
