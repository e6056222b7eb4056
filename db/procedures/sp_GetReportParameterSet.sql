-- sp_GetReportParameterSet @reportParameterSet_id: a parameter set of a report with its last unit test
SELECT s.id, s.id AS reportParameterSet_id, s.report_id, s.mandator_id, s.name, s.executeAsUnitTest, s.lastUnitTest, s.lastUnitTestPassed,
    s.created, s.createdBy, s.modified, s.modifiedBy
FROM tblReportParameterSets s WHERE s.id = @reportParameterSet_id;
