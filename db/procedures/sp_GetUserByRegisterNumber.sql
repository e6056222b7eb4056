-- sp_GetUserByRegisterNumber @registerNumber, @mandator_id: the users (not deleted) of the mandator with that register
-- number (user_id, descUserCn); the caller takes a user only when it is the one row.
SELECT intUserCn AS user_id, descUserCn
FROM tableUsers
WHERE mandator_id = @mandator_id AND registernumber = @registerNumber AND deleted = 0;
