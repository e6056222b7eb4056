-- sp_ActivateSelfRegisteredUsersPassword @user_id: gives the user created from a self-registration the (one-way
-- encrypted) password he registered with. Return status 1 when he was not created from one.
UPDATE tableUsers
SET password = (SELECT s.password FROM tblSelfRegisteredUsers s
                WHERE s.mandator_id = tableUsers.mandator_id AND s.login = tableUsers.descUserCn ORDER BY s.created DESC LIMIT 1),
    passwordChanged = getdate()
WHERE intUserCn = @user_id
  AND EXISTS (SELECT 1 FROM tblSelfRegisteredUsers s WHERE s.mandator_id = tableUsers.mandator_id AND s.login = tableUsers.descUserCn);

SELECT CASE WHEN changes() = 1 THEN 0 ELSE 1 END AS [@RETURN_VALUE];
