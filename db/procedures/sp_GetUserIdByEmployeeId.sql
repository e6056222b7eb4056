-- sp_GetUserIdByEmployeeId @mandator_id, @employee_id: the id of the user (not deleted) of the mandator with that
-- employee id (no row when there is none).
SELECT intUserCn AS user_id
FROM tableUsers
WHERE mandator_id = @mandator_id AND employeeId = @employee_id AND deleted = 0
ORDER BY intUserCn
LIMIT 1;
