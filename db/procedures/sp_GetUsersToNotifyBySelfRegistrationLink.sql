-- sp_GetUsersToNotifyBySelfRegistrationLink @reason, @mandator_id, @selfRegistrationLink_id: the users assigned to the self-registration link, with their business mail address, as mail recipients for that reason
SELECT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblSelfRegistrationLinksUsers l
JOIN v_Users u ON u.intUserCn = l.user_id AND u.mandator_id = @mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE l.selfRegistrationLink_id = @selfRegistrationLink_id AND u.blocked = 0
ORDER BY u.descUserCn;
