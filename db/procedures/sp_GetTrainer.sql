-- sp_GetTrainer @id: the trainer (an internal one with the user's name and login)
SELECT tr.id, tr.mandator_id, tr.multiMandator, tr.user_id, CAST(CASE WHEN tr.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS isInternal,
    CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName,
    u.descUserCn AS login, tr.telephoneNumber, tr.email, tr.company, tr.street, tr.zip, tr.city, tr.fee, tr.description,
    tr.contactPersonID, tr.isQualifiedTrainer, tr.teamsLink
FROM tblTrainers tr LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE tr.id = @id AND tr.isDeleted = 0;
