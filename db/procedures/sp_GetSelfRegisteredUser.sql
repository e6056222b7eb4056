-- sp_GetSelfRegisteredUser @selfRegistrationUser_id: the self-registered user.
SELECT id, mandator_id, selfRegistrationLink_id, login, password, title, firstname, lastname, streetname, streetnumber,
    zipcode, town, company, department, agency, phone, email, registernumber, status, statusReason, statusModified,
    statusModifiedBy, user_id, created
FROM tblSelfRegisteredUsers
WHERE id = @selfRegistrationUser_id;
