-- sp_ChangeUserWithHistory @userId, @office: changes the user's office and, when it changes, keeps the new one with
-- the date in the user's history. Return status 0.
INSERT INTO tblUsersHistory (user_id, office, validFrom)
SELECT intUserCn, @office, getdate()
FROM tableUsers
WHERE intUserCn = @userId AND office IS NOT @office;

UPDATE tableUsers SET office = @office
WHERE intUserCn = @userId;
