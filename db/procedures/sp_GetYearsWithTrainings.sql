-- sp_GetYearsWithTrainings @mandator_id: the years in which events (of the mandator; all when none is given) start, the latest first
SELECT DISTINCT CAST(strftime('%Y', startDate) AS int) AS year
FROM tblTrainings
WHERE startDate IS NOT NULL AND (@mandator_id IS NULL OR mandator_id = @mandator_id)
ORDER BY year DESC;
