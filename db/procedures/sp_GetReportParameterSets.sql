-- sp_GetReportParameterSets @report_id, @mandator_id, @executeAsUnitTest: the parameter sets (of the report, of the mandator, run as unit test or not: each when given), with their report's codekey and name and their last unit test, by report and name
SELECT s.id, s.id AS reportParameterSet_id, s.report_id, r.codekey, r.name AS reportName, s.mandator_id, s.name, s.executeAsUnitTest,
    s.lastUnitTest, s.lastUnitTestPassed, s.created, s.createdBy, s.modified, s.modifiedBy
FROM tblReportParameterSets s JOIN tblReports r ON r.id = s.report_id
WHERE (@report_id IS NULL OR s.report_id = @report_id) AND (@mandator_id IS NULL OR s.mandator_id = @mandator_id)
  AND (@executeAsUnitTest IS NULL OR s.executeAsUnitTest = @executeAsUnitTest)
ORDER BY r.name, s.name;
