-- sp_GetUsersToNotifyByRole @reason, @mandator_id, @role_id: the users of the mandator with the role, with their business mail address, as mail recipients for that reason
SELECT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM v_Users u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.mandator_id = @mandator_id AND u.securityId = @role_id AND u.blocked = 0 AND u.userType IS NULL
ORDER BY u.descUserCn;
