-- sp_StatsGetReCertificationYears @mandator_id, @multiMandator: the years (year) in which recertifications of the mandator's users (of all mandators' users with @multiMandator 1) run out (tblStatusUserItemOverride.overrideDate)
SELECT DISTINCT CAST(strftime('%Y', o.overrideDate) AS int) AS year
FROM tblStatusUserItemOverride o JOIN v_Users u ON u.intUserCn = o.user_id
WHERE o.overrideDate IS NOT NULL AND (@multiMandator = 1 OR u.mandator_id = @mandator_id)
ORDER BY year;
