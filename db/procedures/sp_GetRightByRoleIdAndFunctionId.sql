-- sp_GetRightByRoleIdAndFunctionId @role_id, @function_id, @mandator_id: return status 1 when the role of the mandator
-- has the function, else 0.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblRolesFunctions
                         WHERE role_id = @role_id AND function_id = @function_id AND mandator_id = @mandator_id)
            THEN 1 ELSE 0 END AS [@RETURN_VALUE];
