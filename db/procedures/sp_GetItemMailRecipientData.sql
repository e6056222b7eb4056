-- sp_GetItemMailRecipientData @userIdsToNotify (typeIntList): the mail recipients data of the users (UserId, Email,
-- FirstName, LastName, Logon, Gender, MandatorId, LanguageId).
SELECT u.intUserCn AS UserId, c.email AS Email, u.firstname AS FirstName, u.lastname AS LastName, u.descUserCn AS Logon,
       ifnull(u.gender, 0) AS Gender, u.mandator_id AS MandatorId, ifnull(u.language_id, 1031) AS LanguageId
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.intUserCn IN (SELECT id FROM @userIdsToNotify) AND u.deleted = 0;
