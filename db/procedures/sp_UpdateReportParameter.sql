-- sp_UpdateReportParameter @reportParameter_id, @mandator_id, @isSystemParameter, @name, @queryParameterName, @report_id, @reportParameterType_id, @isRequired, @contextName, @defaultValue, @widthPixels, @renderHint, @disableParameter, @allowMultiSelect: creates (no @reportParameter_id) or changes a report parameter; with @report_id also its settings in that report, with @reportParameterType_id its settings in that parameter type (@disableParameter only there); answers the parameter's row
SELECT ifnull(@reportParameter_id, newid()) AS [@reportParameter_id];
UPDATE tblReportParameters SET mandator_id = @mandator_id, isSystemParameter = ifnull(@isSystemParameter, 0), name = @name,
    queryParameterName = @queryParameterName
WHERE id = @reportParameter_id;
INSERT INTO tblReportParameters (id, mandator_id, isSystemParameter, name, queryParameterName)
SELECT @reportParameter_id, @mandator_id, ifnull(@isSystemParameter, 0), @name, @queryParameterName
WHERE NOT EXISTS (SELECT 1 FROM tblReportParameters WHERE id = @reportParameter_id);
UPDATE tblReportsReportParameters SET isRequired = ifnull(@isRequired, isRequired), contextName = @contextName, defaultValue = @defaultValue,
    widthPixels = @widthPixels, renderHint = ifnull(@renderHint, 0), allowMultiSelect = ifnull(@allowMultiSelect, 0)
WHERE report_id = @report_id AND reportParameter_id = @reportParameter_id;
UPDATE tblReportParameterTypesReportParameters SET isRequired = ifnull(@isRequired, isRequired), contextName = @contextName,
    defaultValue = @defaultValue, widthPixels = @widthPixels, renderHint = ifnull(@renderHint, 0),
    disableParameter = ifnull(@disableParameter, 0), allowMultiSelect = ifnull(@allowMultiSelect, 0)
WHERE reportParameterType_id = @reportParameterType_id AND reportParameter_id = @reportParameter_id;
SELECT p.id, p.mandator_id, p.isSystemParameter, p.name, p.queryParameterName, p.type, p.reportParameterType_id, p.typeName, p.query, p.usedByCount
FROM vReportParameters p WHERE p.id = @reportParameter_id;
