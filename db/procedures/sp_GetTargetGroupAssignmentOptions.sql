-- sp_GetTargetGroupAssignmentOptions @mandator_id: the options of the rule job of the mandator (no row when none are saved).
SELECT mandator_id, createTargetGroups, assignUsers, unAssignUsers, executionFrequency, eachTime, dayOfWeek, dayOfMonth,
    firstLast, overrideUserImport, overrideManual
FROM tblTargetGroupAssignmentOptions
WHERE mandator_id = @mandator_id;
