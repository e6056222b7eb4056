-- sp_GetUsersBasicDetailsByMandatorAndLogon @mandatorId, @userLogons (typeStringList): the basic details of the users
-- (not deleted) of the mandator with those logins (UserBasicDetails: user_id, language_id, logon, first_name,
-- last_name, business_email, gender, instance_link), by login.
SELECT u.intUserCn AS user_id, u.language_id, u.descUserCn AS logon, u.firstname AS first_name, u.lastname AS last_name,
    c.email AS business_email, CAST(ifnull(u.gender, 0) AS int) AS gender, u.instanceLink AS instance_link
FROM tableUsers u
JOIN @userLogons l ON l.text = u.descUserCn
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.mandator_id = @mandatorId AND u.deleted = 0
ORDER BY u.descUserCn;
