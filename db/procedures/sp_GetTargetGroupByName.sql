-- sp_GetTargetGroupByName @name, @mandator_id: the target groups of that mandator with that name; return status 0.
SELECT id, name, mandator_id, description
FROM tableTargetGroups
WHERE name = @name COLLATE NOCASE AND mandator_id = @mandator_id COLLATE NOCASE;

SELECT 0 AS [@RETURN_VALUE];
