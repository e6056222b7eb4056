-- sp_GetUsersToNotifyByOrganisationRole @reason, @mandator_id, @user_id: the users holding an organisation role for the user, with their business mail address, as mail recipients for that reason
SELECT DISTINCT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblUsersOrganisationRoles r
JOIN v_Users u ON u.intUserCn = r.user_id AND u.mandator_id = @mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE r.for_user_id = @user_id AND u.blocked = 0
ORDER BY u.descUserCn;
