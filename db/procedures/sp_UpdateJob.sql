-- sp_UpdateJob @id, @name, @description, @enabled, @jobType, @imageName, @typeName, @parameters, @repeatType, @repeatSeconds, @repeatTime, @repeatDayOfMonth, @user_id, @warnTimeSpan, @errorTimeSpan: changes a job; 1 when there is no such job, 2 when another job has that name
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM tblJobs WHERE id = @id) THEN 1
    WHEN EXISTS (SELECT 1 FROM tblJobs WHERE name = @name AND id <> @id) THEN 2 ELSE 0 END AS [@RETURN_VALUE];
UPDATE tblJobs SET name = @name, description = @description, enabled = @enabled, jobType = @jobType, imageName = @imageName,
    typeName = @typeName, parameters = @parameters, repeatType = @repeatType, repeatSeconds = @repeatSeconds, repeatTime = @repeatTime,
    repeatDayOfMonth = @repeatDayOfMonth, warnTimeSpan = @warnTimeSpan, errorTimeSpan = @errorTimeSpan, modified = getdate(), modifiedBy = @user_id
WHERE id = @id AND @RETURN_VALUE = 0;
