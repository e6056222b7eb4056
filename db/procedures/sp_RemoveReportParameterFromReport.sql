-- sp_RemoveReportParameterFromReport @report_id, @reportParameter_id: takes the parameter (all parameters when none is given) from a report, with its values in the report's parameter sets
DELETE FROM tblReportParameterSetValues
WHERE reportParameterSet_id IN (SELECT id FROM tblReportParameterSets WHERE report_id = @report_id)
  AND (@reportParameter_id IS NULL OR reportParameter_id = @reportParameter_id);
DELETE FROM tblReportsReportParameters WHERE report_id = @report_id AND (@reportParameter_id IS NULL OR reportParameter_id = @reportParameter_id);
