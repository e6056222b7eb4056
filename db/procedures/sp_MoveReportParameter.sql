-- sp_MoveReportParameter @report_id, @reportParameter_id, @direction: moves a parameter of a report one place up (@direction < 0) or down (> 0): it swaps its place with the neighbour's
SELECT sortOrder AS [@from] FROM tblReportsReportParameters WHERE report_id = @report_id AND reportParameter_id = @reportParameter_id;
SELECT CASE WHEN @direction < 0
    THEN (SELECT max(sortOrder) FROM tblReportsReportParameters WHERE report_id = @report_id AND sortOrder < @from)
    ELSE (SELECT min(sortOrder) FROM tblReportsReportParameters WHERE report_id = @report_id AND sortOrder > @from) END AS [@to];
UPDATE tblReportsReportParameters SET sortOrder = CASE WHEN sortOrder = @to THEN @from ELSE @to END
WHERE report_id = @report_id AND @to IS NOT NULL AND @direction <> 0
  AND (sortOrder = @to OR reportParameter_id = @reportParameter_id);
