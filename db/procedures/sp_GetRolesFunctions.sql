-- sp_GetRolesFunctions @mandator_id: the functions granted to each role of the mandator (role_id, function_id; all
-- mandators' when NULL). Return status 0.
SELECT rf.mandator_id, rf.role_id, r.name AS roleName, rf.function_id
FROM tblRolesFunctions rf
JOIN tblRoles r ON r.id = rf.role_id
WHERE @mandator_id IS NULL OR rf.mandator_id = @mandator_id
ORDER BY rf.role_id, rf.function_id;
