-- sp_GetUserOfTrainer @trainer_id: the user of an internal trainer (name, login, business contact, language, virtual class
-- room ids), as the virtual class room registers trainers; no row for an external trainer or a deleted user.
SELECT u.intUserCn, u.descUserCn, u.firstname AS Vorname, u.lastname AS Nachname, u.title, u.companyAD, u.language_id AS Language_ID,
    c.email, c.street AS streetname, c.number AS streetnumber, c.zipCode AS zipcode, c.town, c.country, c.phone, c.mobile,
    x.vitero_id, x.netucate_id
FROM tblTrainers t
JOIN tableUsers u ON u.intUserCn = t.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblUserExternalReferences x ON x.user_id = u.intUserCn
WHERE t.id = @trainer_id AND u.deleted = 0;
