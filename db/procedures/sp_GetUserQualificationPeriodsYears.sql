-- sp_GetUserQualificationPeriodsYears @qualification_id, @user_id: the users' periods of the qualification (only the
-- user's when given) with the year each is accounted in (its year, else the year it starts in), the latest first
SELECT p.id, p.qualification_id, p.user_id, p.startDate, p.endDate,
       CAST(ifnull(p.year, strftime('%Y', p.startDate)) AS int) AS year, p.status, p.changed, p.changedBy_user_id
FROM tblUserQualificationPeriods p
WHERE p.qualification_id = @qualification_id AND (@user_id IS NULL OR p.user_id = @user_id)
ORDER BY p.startDate DESC, p.user_id;
