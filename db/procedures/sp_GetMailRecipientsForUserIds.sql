-- sp_GetMailRecipientsForUserIds @userIdList typeIntList: the users of the ids as mail recipients (MailRecipient): logon, names, business mail address and phone, gender, mandator and language
SELECT u.intUserCn AS user_id, c.email, u.firstname AS first_name, u.lastname AS last_name, u.descUserCn AS logon, c.phone,
    CAST(ifnull(u.gender, 0) AS int) AS gender, u.mandator_id, CAST(ifnull(u.language_id, 0) AS int) AS language_id
FROM v_Users u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.intUserCn IN (SELECT id FROM @userIdList)
ORDER BY u.intUserCn;
