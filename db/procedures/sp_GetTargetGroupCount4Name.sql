-- sp_GetTargetGroupCount4Name @mandator_id, @excluded_id, @descRole, @count OUTPUT: how many other target groups of the
-- mandator (not @excluded_id) have the title @descRole.
SELECT COUNT(*) AS [@count]
FROM tblTargetGroups
WHERE mandator_id = @mandator_id AND title = @descRole AND id <> ifnull(@excluded_id, 0);

SELECT 0 AS [@RETURN_VALUE];
