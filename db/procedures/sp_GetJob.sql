-- sp_GetJob @id: a job of the job scheduler
SELECT id, name, description, enabled, jobType, imageName, typeName, parameters, repeatType, repeatSeconds, repeatTime,
    repeatDayOfMonth, warnTimeSpan, errorTimeSpan, created, createdBy, modified, modifiedBy
FROM tblJobs WHERE id = @id;
