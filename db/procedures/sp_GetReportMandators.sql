-- sp_GetReportMandators @report_id: the mandators the report names (see its mandatorMode), by name
SELECT m.id AS mandator_id, m.name, m.description
FROM tblReportsMandators rm JOIN tableMandators m ON m.id = rm.mandator_id
WHERE rm.report_id = @report_id
ORDER BY m.name;
