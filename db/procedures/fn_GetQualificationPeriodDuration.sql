-- fn_GetQualificationPeriodDuration(@qualification_id): the duration of the qualification's periods in months (its current row)
SELECT q.periodDurationMonths FROM tblQualifications q WHERE q.id = @qualification_id ORDER BY q.version DESC LIMIT 1
