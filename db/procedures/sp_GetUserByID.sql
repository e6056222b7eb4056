-- sp_GetUserByID @user_id: name, login, mandator, language and business e-mail of a user that is not deleted (BOUser.SelectByID)
SELECT u.intUserCn AS user_id, u.intUserCn, u.descUserCn, u.firstname, u.lastname, u.title, u.gender, c.email, u.mandator_id,
    u.language_id AS Language_ID, u.securityId AS SecurityID, u.blocked
FROM v_Users u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.intUserCn = @user_id;
