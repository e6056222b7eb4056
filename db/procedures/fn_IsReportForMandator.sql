-- fn_IsReportForMandator(@report_id, @owner_id, @mandatorMode, @mandator_id): 1 if the mandator may use the report: its own (@owner_id), one shared with it (mandatorMode 1, IncludeMandators: with the mandators the report names, with all when it names none) or one not withheld from it (-1, ExcludeMandators: from the mandators it names); else 0
SELECT CASE WHEN @owner_id = @mandator_id
    OR (@mandatorMode = 1 AND (NOT EXISTS (SELECT 1 FROM tblReportsMandators x WHERE x.report_id = @report_id)
        OR EXISTS (SELECT 1 FROM tblReportsMandators x WHERE x.report_id = @report_id AND x.mandator_id = @mandator_id)))
    OR (@mandatorMode = -1 AND NOT EXISTS (SELECT 1 FROM tblReportsMandators x WHERE x.report_id = @report_id AND x.mandator_id = @mandator_id))
    THEN 1 ELSE 0 END
