-- sp_GetTrainersForContactPerson @contactPersonID: the (not deleted) trainers whose contact person the user is, with their full name (fullName: last name, first name)
SELECT tr.id, tr.mandator_id, tr.user_id, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName, CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName,
    CAST(ifnull(u.lastname, tr.lastName) || ', ' || ifnull(u.firstname, tr.firstName) AS nvarchar) AS fullName, tr.email, tr.company
FROM tblTrainers tr LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE tr.contactPersonID = @contactPersonID AND tr.isDeleted = 0;
