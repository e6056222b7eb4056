-- sp_RemoveMandatorFromReport @report_id, @mandatorName: takes the mandator of that name from the mandators the report names
DELETE FROM tblReportsMandators
WHERE report_id = @report_id AND mandator_id IN (SELECT id FROM tableMandators WHERE name = @mandatorName);
