-- sp_GetReportFormatList @report_id: the result formats a report offers, in their order: those listed for it, else its own format_id
SELECT f.id, f.format_id, f.sortOrder FROM tblReportsResultFormats f WHERE f.report_id = @report_id
UNION ALL
SELECT r.id, r.format_id, 0 FROM tblReports r
WHERE r.id = @report_id AND NOT EXISTS (SELECT 1 FROM tblReportsResultFormats f WHERE f.report_id = r.id)
ORDER BY 3;
