-- sp_GetTrainingContactPersons @training_id: the contact persons (users) of an event with their full names
SELECT cp.user_id, u.descUserCn AS logon, u.firstname, u.lastname,
    trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS fullName, c.email
FROM tblTrainingsContactPersons cp JOIN tableUsers u ON u.intUserCn = cp.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE cp.training_id = @training_id ORDER BY u.lastname, u.firstname;
