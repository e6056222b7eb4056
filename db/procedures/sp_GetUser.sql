-- sp_GetUser @intUserCn (or @user_id): all data of the user, deleted users included: the user row with the
-- names the readers use (user_id, vorname, nachname, Passwort, SecurityID, Language_ID, ...), the business e-mail, the
-- external ids, the custom attributes and the logins of the users who created and last changed it.
SELECT u.intUserCn AS user_id, u.intUserCn, u.mandator_id, u.descUserCn, u.password AS Passwort,
    u.firstname AS vorname, u.lastname AS nachname, u.title, c.email, u.securityId AS SecurityID, u.gender,
    u.language_id AS Language_ID, u.birthday, u.employeeId, u.registernumber, u.sso_id, u.division, u.postalCode,
    u.office, u.companyAD, u.region, u.area, u.userStatus, u.userStatusStart, u.accountExpiresOn, u.blocked,
    u.importer_id, u.isQualifiedTrainer, u.teamsLink, u.instanceLink, u.viewDoorpage,
    u.firstTalnoniaSeminarId, u.currentTalnoniaSeminarId,
    u.remindAppointment, u.remindAppointmentBefore, u.remindForumASAP, u.remindForumDaily, u.remindNews,
    u.remindDataExchangeASAP, u.remindDataExchangeDaily, u.passwordChanged, u.deleted,
    u.created, u.modified, cu.descUserCn AS createdByUser, mu.descUserCn AS modifiedByUser,
    x.azureAD_id, x.gutberaten_id, x.netucate_id, x.vitero_id,
    e.customAttribute1, e.customAttribute2, e.customAttribute3, e.customAttribute4, e.customAttribute5, e.customAttribute6, e.customAttribute7, e.customAttribute8,
    e.customAttribute9, e.customAttribute10, e.customAttribute11, e.customAttribute12, e.customAttribute13, e.customAttribute14, e.customAttribute15, e.customAttribute16,
    e.customAttribute17, e.customAttribute18, e.customAttribute19, e.customAttribute20, e.customAttribute21, e.customAttribute22, e.customAttribute23, e.customAttribute24,
    e.customAttribute25, e.customAttribute26, e.customAttribute27, e.customAttribute28, e.customAttribute29, e.customAttribute30, e.customAttribute31, e.customAttribute32,
    e.customAttribute33, e.customAttribute34, e.customAttribute35, e.customAttribute36, e.customAttribute37, e.customAttribute38, e.customAttribute39, e.customAttribute40
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblUserExternalReferences x ON x.user_id = u.intUserCn
LEFT JOIN tblUsersExtendedData e ON e.user_id = u.intUserCn
LEFT JOIN tableUsers cu ON cu.intUserCn = u.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = u.modifiedBy
WHERE u.intUserCn = coalesce(@intUserCn, @user_id);
