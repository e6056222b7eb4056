-- sp_ApplyFunctionToRole @role_id, @function_id, @mandator_id: grants the function to the role of the mandator (once).
-- Return status 0; 1 when there is no such role or mandator.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblRoles WHERE id = @role_id)
             AND EXISTS (SELECT 1 FROM tableMandators WHERE id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

INSERT OR IGNORE INTO tblRolesFunctions (mandator_id, role_id, function_id)
SELECT @mandator_id, @role_id, @function_id
WHERE @RETURN_VALUE = 0;
