-- sp_SaveReportParameterSet @id, @report_id, @mandator_id, @name, @executeAsUnitTest, @current_user_id, @clearValues, @new_id OUTPUT: creates (no @id) or changes a named set of parameter values of a report; @clearValues drops its values
SELECT ifnull(@id, newid()) AS [@new_id];
UPDATE tblReportParameterSets SET report_id = @report_id, mandator_id = @mandator_id, name = @name, executeAsUnitTest = @executeAsUnitTest,
    modified = getdate(), modifiedBy = @current_user_id
WHERE id = @new_id;
INSERT INTO tblReportParameterSets (id, report_id, mandator_id, name, executeAsUnitTest, created, createdBy)
SELECT @new_id, @report_id, @mandator_id, @name, @executeAsUnitTest, getdate(), @current_user_id
WHERE NOT EXISTS (SELECT 1 FROM tblReportParameterSets WHERE id = @new_id);
DELETE FROM tblReportParameterSetValues WHERE reportParameterSet_id = @new_id AND @clearValues = 1;
