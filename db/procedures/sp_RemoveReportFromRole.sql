-- sp_RemoveReportFromRole @report_id, @role_id: takes the report from the role (from all roles when none is given)
DELETE FROM tblReportsRoles WHERE report_id = @report_id AND (@role_id IS NULL OR role_id = @role_id);
