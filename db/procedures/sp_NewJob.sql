-- sp_NewJob @id, @name, @description, @enabled, @jobType, @imageName, @typeName, @parameters, @repeatType, @repeatSeconds, @repeatTime, @repeatDayOfMonth, @user_id, @warnTimeSpan, @errorTimeSpan: creates a job; 1 when a job of that name exists
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblJobs WHERE name = @name) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
INSERT INTO tblJobs (id, name, description, enabled, jobType, imageName, typeName, parameters, repeatType, repeatSeconds, repeatTime,
    repeatDayOfMonth, warnTimeSpan, errorTimeSpan, created, createdBy)
SELECT @id, @name, @description, @enabled, @jobType, @imageName, @typeName, @parameters, @repeatType, @repeatSeconds, @repeatTime,
    @repeatDayOfMonth, @warnTimeSpan, @errorTimeSpan, getdate(), @user_id
WHERE @RETURN_VALUE = 0;
