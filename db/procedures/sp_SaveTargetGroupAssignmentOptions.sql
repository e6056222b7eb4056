-- sp_SaveTargetGroupAssignmentOptions @mandator_id, @createTargetGroups, @assignUsers, @unAssignUsers, @executionFrequency,
-- @eachTime, @dayOfWeek, @dayOfMonth, @firstLast, @overrideUserImport, @overrideManual: saves the options of the rule job
-- of the mandator.
INSERT OR REPLACE INTO tblTargetGroupAssignmentOptions (mandator_id, createTargetGroups, assignUsers, unAssignUsers,
    executionFrequency, eachTime, dayOfWeek, dayOfMonth, firstLast, overrideUserImport, overrideManual)
VALUES (lower(@mandator_id), @createTargetGroups, @assignUsers, @unAssignUsers, @executionFrequency, @eachTime, @dayOfWeek,
    @dayOfMonth, @firstLast, @overrideUserImport, @overrideManual);

SELECT 0 AS [@RETURN_VALUE];
