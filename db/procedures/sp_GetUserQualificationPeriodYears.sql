-- sp_GetUserQualificationPeriodYears @qualification_id: the years the users' periods of the qualification are accounted
-- in (their year, else the year they start in), the latest first
SELECT DISTINCT CAST(ifnull(p.year, strftime('%Y', p.startDate)) AS int) AS year
FROM tblUserQualificationPeriods p
WHERE p.qualification_id = @qualification_id
ORDER BY 1 DESC;
