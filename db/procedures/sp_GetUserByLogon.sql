-- sp_GetUserByLogon @mandator_id, @logon: the user of the mandator with that login that is not deleted (the columns of
-- an AppUser: user_id, vorname, nachname, SecurityID, Language_ID, business e-mail, reminders, classroom ids).
SELECT u.intUserCn AS user_id, u.mandator_id, u.descUserCn, u.firstname AS vorname, u.lastname AS nachname, u.title,
    c.email, u.securityId AS SecurityID, u.gender, u.language_id AS Language_ID, u.blocked, u.accountExpiresOn,
    u.remindAppointment, u.remindAppointmentBefore, u.remindForumASAP, u.remindForumDaily, u.remindNews,
    u.remindDataExchangeASAP, u.remindDataExchangeDaily, x.vitero_id, x.netucate_id
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblUserExternalReferences x ON x.user_id = u.intUserCn
WHERE u.mandator_id = @mandator_id AND u.descUserCn = @logon AND u.deleted = 0;
