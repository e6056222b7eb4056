-- sp_GetActiveMandators: all mandators that are not (logically) deleted, ordered by name.
SELECT id, name, description, host
FROM tableMandators
WHERE deleted = 0 AND (logicallyDeletionDate IS NULL OR logicallyDeletionDate > getdate())
ORDER BY name;
