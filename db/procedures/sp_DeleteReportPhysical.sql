-- sp_DeleteReportPhysical @report_id: deletes a report with its parameter assignments, parameter sets and their values, roles, mandators and result formats (parameter types that took their values from it lose that report); 1 when there is no such report
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblReports WHERE id = @report_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
DELETE FROM tblReportParameterSetValues WHERE reportParameterSet_id IN (SELECT id FROM tblReportParameterSets WHERE report_id = @report_id);
DELETE FROM tblReportParameterSets WHERE report_id = @report_id;
DELETE FROM tblReportsReportParameters WHERE report_id = @report_id;
DELETE FROM tblReportsRoles WHERE report_id = @report_id;
DELETE FROM tblReportsMandators WHERE report_id = @report_id;
DELETE FROM tblReportsResultFormats WHERE report_id = @report_id;
UPDATE tblReportParameterTypes SET report_id = NULL WHERE report_id = @report_id;
DELETE FROM tblReports WHERE id = @report_id;
