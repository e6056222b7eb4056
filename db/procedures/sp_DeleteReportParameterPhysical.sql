-- sp_DeleteReportParameterPhysical @reportParameter_id: deletes a report parameter that no report and no parameter type uses, with its values in parameter sets; 1 (nothing deleted) while it is in use
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblReportsReportParameters WHERE reportParameter_id = @reportParameter_id)
    OR EXISTS (SELECT 1 FROM tblReportParameterTypesReportParameters WHERE reportParameter_id = @reportParameter_id) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
DELETE FROM tblReportParameterSetValues WHERE reportParameter_id = @reportParameter_id AND @RETURN_VALUE = 0;
DELETE FROM tblReportParameters WHERE id = @reportParameter_id AND @RETURN_VALUE = 0;
