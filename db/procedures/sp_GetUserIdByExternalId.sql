-- sp_GetUserIdByExternalId @external_id: the user whose Azure AD object id is @external_id (no row if none).
SELECT r.user_id FROM tblUserExternalReferences r
JOIN tableUsers u ON u.intUserCn = r.user_id
WHERE r.azureAD_id = lower(@external_id) AND u.deleted = 0;
