-- sp_GetRolesForReport @report_id: the roles that may run the report
SELECT role_id FROM tblReportsRoles WHERE report_id = @report_id ORDER BY role_id;
