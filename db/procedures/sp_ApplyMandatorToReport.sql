-- sp_ApplyMandatorToReport @report_id, @mandatorName: adds the mandator of that name to the mandators the report names (see its mandatorMode)
INSERT INTO tblReportsMandators (report_id, mandator_id)
SELECT @report_id, m.id FROM tableMandators m
WHERE m.name = @mandatorName AND EXISTS (SELECT 1 FROM tblReports WHERE id = @report_id)
  AND NOT EXISTS (SELECT 1 FROM tblReportsMandators x WHERE x.report_id = @report_id AND x.mandator_id = m.id);
