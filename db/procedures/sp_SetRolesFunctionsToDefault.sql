-- sp_SetRolesFunctionsToDefault @mandator_id: gives the roles of the mandator the functions the roles of the mandator
-- 'default' have (those it granted beyond them are taken away). Return status 0; 1 when there is no such mandator.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableMandators WHERE id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

DELETE FROM tblRolesFunctions
WHERE mandator_id = @mandator_id AND @RETURN_VALUE = 0
  AND mandator_id <> (SELECT id FROM tableMandators WHERE name = 'default');

INSERT OR IGNORE INTO tblRolesFunctions (mandator_id, role_id, function_id)
SELECT @mandator_id, rf.role_id, rf.function_id
FROM tblRolesFunctions rf JOIN tableMandators d ON d.id = rf.mandator_id
WHERE d.name = 'default' AND @RETURN_VALUE = 0;
