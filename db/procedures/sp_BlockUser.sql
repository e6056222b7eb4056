-- sp_BlockUser @mandator_id, @logon: blocks the user of the mandator with that login; the result is the user's id
-- (no row when there is no such user).
UPDATE tableUsers SET blocked = 1, modified = getdate()
WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0;

SELECT intUserCn AS user_id
FROM tableUsers
WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0 AND blocked = 1;
