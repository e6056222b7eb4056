-- sp_UpdateQualificationPeriod @qualificationPeriod_id, @year, @user_id: the calendar year the user's qualification period is accounted in, changed by @user_id. Return 1: no such period.
UPDATE tblUserQualificationPeriods SET year = @year, changed = getdate(), changedBy_user_id = @user_id WHERE id = @qualificationPeriod_id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
