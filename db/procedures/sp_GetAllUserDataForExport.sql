-- sp_GetAllUserDataForExport: the data of all users (not deleted, no technical users) of all mandators for an export:
-- mandator, login, names, role, language, business contact data, organisational data and the target groups (titles,
-- separated by ', '), by mandator and login. Return status 0.
SELECT m.name AS mandator, u.intUserCn AS user_id, u.descUserCn AS login, u.title, u.firstname, u.lastname, u.gender,
    u.birthday, r.name AS role, l.threeLetterName AS language, c.email, c.phone, c.mobile, c.street, c.number,
    c.zipCode, c.town, c.country, u.division, u.office, u.postalCode, u.companyAD, u.region, u.area, u.employeeId,
    u.registernumber, u.blocked, u.accountExpiresOn, u.created,
    (SELECT group_concat(tg.title, ', ') FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
     WHERE utg.UserCn = u.intUserCn) AS targetGroups
FROM tableUsers u
JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN tblRoles r ON r.id = u.securityId
LEFT JOIN tblLanguages l ON l.id = u.language_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.deleted = 0 AND u.userType IS NULL
ORDER BY m.name, u.descUserCn;
