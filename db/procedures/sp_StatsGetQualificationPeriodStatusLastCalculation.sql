-- sp_StatsGetQualificationPeriodStatusLastCalculation: when the statuses of the users' qualification periods were
-- calculated last (statusLastCalculated; NULL when never)
SELECT CAST(max(p.statusLastCalculated) AS datetime) AS statusLastCalculated FROM tblUserQualificationPeriods p;
