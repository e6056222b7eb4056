-- sp_GetReportParameterSetByName @report_id, @mandator_id, @parameterSetName: the id of the mandator's parameter set of that name for the report
SELECT s.id AS reportParameterSet_id FROM tblReportParameterSets s
WHERE s.report_id = @report_id AND s.mandator_id = @mandator_id AND s.name = @parameterSetName;
