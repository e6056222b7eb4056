-- sp_GetUserByID @user_id: name, login, language, business e-mail and mandator of the user, when not deleted.
SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname, u.title, u.language_id AS Language_ID, c.email,
    u.mandator_id, u.securityId AS SecurityID
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.intUserCn = @user_id AND u.deleted = 0;
