-- sp_AssignUserExternalId @user_id, @external_id: gives the user the external id (the register number,
-- tableUsers.registernumber, UserModel.ExternalID). Return status 0; 1 when there is no such user (not deleted);
-- 2 when another user of the user's mandator has that external id.
SELECT CASE
    WHEN NOT EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id AND deleted = 0) THEN 1
    WHEN ifnull(@external_id, '') <> '' AND EXISTS (
        SELECT 1 FROM tableUsers o JOIN tableUsers u ON u.intUserCn = @user_id
        WHERE o.mandator_id = u.mandator_id AND o.intUserCn <> u.intUserCn AND o.deleted = 0 AND o.registernumber = @external_id) THEN 2
    ELSE 0 END AS [@RETURN_VALUE];

UPDATE tableUsers SET registernumber = nullif(@external_id, ''), modified = getdate()
WHERE intUserCn = @user_id AND @RETURN_VALUE = 0;
