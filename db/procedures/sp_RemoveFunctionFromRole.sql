-- sp_RemoveFunctionFromRole @role_id, @function_id, @mandator_id: takes the function from the role of the mandator.
DELETE FROM tblRolesFunctions
WHERE role_id = @role_id AND function_id = @function_id AND mandator_id = @mandator_id;
