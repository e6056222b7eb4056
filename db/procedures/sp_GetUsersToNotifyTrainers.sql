-- sp_GetUsersToNotifyTrainers @reason, @mandator_id, @training_id: the trainers of the training (their user’s business mail address, else the trainer’s own), as mail recipients for that reason
SELECT t.user_id, u.descUserCn AS logonname, ifnull(u.firstname, t.firstName) AS firstname, ifnull(u.lastname, t.lastName) AS lastname,
    ifnull(c.email, t.email) AS email, u.gender, u.language_id, @reason AS reason
FROM tblTrainingsTrainers tt
JOIN tblTrainers t ON t.id = tt.trainer_id AND t.isDeleted = 0 AND (t.multiMandator = 1 OR t.mandator_id = @mandator_id)
LEFT JOIN v_Users u ON u.intUserCn = t.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE tt.training_id = @training_id
ORDER BY tt.sortOrder;
