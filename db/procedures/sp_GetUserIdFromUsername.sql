-- sp_GetUserIdFromUsername @userName, @mandator_id: the (not deleted) user of the mandator with that login (no row if none).
SELECT intUserCn AS user_id FROM tableUsers
WHERE descUserCn = @userName AND mandator_id = @mandator_id AND deleted = 0;
