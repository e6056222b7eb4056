-- sp_GetTargetGroupByName @name, @mandator_id: the target groups of that mandator with that title; return status 0.
SELECT id, title, mandator_id, description
FROM tblTargetGroups
WHERE title = @name COLLATE NOCASE AND mandator_id = @mandator_id COLLATE NOCASE;

SELECT 0 AS [@RETURN_VALUE];
