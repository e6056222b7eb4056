-- sp_GetUserByMail @MandatorID, @Mail: the users of the mandator, not deleted, whose business e-mail address is @Mail
-- (UserId, LanguageId, Logon, FirstName, LastName, BusinessEmail, Gender, InstanceLink).
SELECT u.intUserCn AS UserId, ifnull(u.language_id, 0) AS LanguageId, u.descUserCn AS Logon, u.firstname AS FirstName,
    u.lastname AS LastName, c.email AS BusinessEmail, ifnull(u.gender, 0) AS Gender, u.instanceLink AS InstanceLink
FROM tableUsers u
JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.mandator_id = @MandatorID AND c.email = @Mail AND u.deleted = 0
ORDER BY u.intUserCn;
