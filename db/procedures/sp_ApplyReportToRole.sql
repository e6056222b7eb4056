-- sp_ApplyReportToRole @report_id, @role_id: lets the role run the report
INSERT INTO tblReportsRoles (report_id, role_id) SELECT @report_id, @role_id
WHERE NOT EXISTS (SELECT 1 FROM tblReportsRoles WHERE report_id = @report_id AND role_id = @role_id);
