-- sp_GetRoleFunctionGrid @mandator_id: the matrix of roles and functions of the mandator: for every role and every
-- function a role of the mandator or of the mandator 'default' has, one row (role_id, roleName, function_id) with
-- granted (1: the mandator's role has it) and isDefault (1: the role of 'default' has it). Return status 0.
SELECT r.id AS role_id, r.name AS roleName, f.function_id,
    CAST(EXISTS (SELECT 1 FROM tblRolesFunctions g WHERE g.mandator_id = @mandator_id AND g.role_id = r.id AND g.function_id = f.function_id) AS bit) AS granted,
    CAST(EXISTS (SELECT 1 FROM tblRolesFunctions g JOIN tableMandators d ON d.id = g.mandator_id
                 WHERE d.name = 'default' AND g.role_id = r.id AND g.function_id = f.function_id) AS bit) AS isDefault
FROM tblRoles r
CROSS JOIN (SELECT DISTINCT rf.function_id FROM tblRolesFunctions rf
            WHERE rf.mandator_id = @mandator_id OR rf.mandator_id = (SELECT id FROM tableMandators WHERE name = 'default')) f
ORDER BY f.function_id, r.id;
