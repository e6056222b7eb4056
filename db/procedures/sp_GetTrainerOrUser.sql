-- sp_GetTrainerOrUser @id: a trainer as a mail recipient: an internal one with his user's names, language, gender and business mail address, an external one with his own names and mail address (user_id NULL, no language or gender)
SELECT tr.id, tr.user_id, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName, CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName,
    u.language_id, u.gender, CAST(ifnull(c.email, tr.email) AS nvarchar) AS email, tr.teamsLink, tr.mandator_id
FROM tblTrainers tr LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE tr.id = @id AND tr.isDeleted = 0;
