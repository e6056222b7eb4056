-- sp_RegisterUnitTest @reportParameterSet_id, @passed: records a unit test run of a report with a parameter set: when, and whether it passed
UPDATE tblReportParameterSets SET lastUnitTest = getdate(), lastUnitTestPassed = @passed WHERE id = @reportParameterSet_id;
