-- sp_GetUsersToNotifyTrainerBosses @reason, @mandator_id, @training_id: the managers (position 1) of the organisation units of the trainers of the training, with their business mail address, as mail recipients for that reason
SELECT DISTINCT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblTrainingsTrainers tt
JOIN tblTrainers t ON t.id = tt.trainer_id AND t.isDeleted = 0
JOIN tblUsersOrganisationUnits uo ON uo.user_id = t.user_id AND uo.position = 0
JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = uo.organisationunit_id AND mo.position = 1
JOIN v_Users u ON u.intUserCn = mo.user_id AND u.mandator_id = @mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE tt.training_id = @training_id AND u.blocked = 0
ORDER BY u.descUserCn;
