-- sp_GetUsersForTrainingActive @mandator_id, @training_id: the users who hold a seat of an event (booked, invited, confirmed); with @mandator_id only
-- users of that mandator
SELECT s.user_id, u.descUserCn AS logon, u.firstname, u.lastname, u.mandator_id, u.language_id, s.statusCode, s.actionTime
FROM vUserTrainingLastStatus s JOIN v_Users u ON u.intUserCn = s.user_id
WHERE s.training_id = @training_id AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')
    AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
ORDER BY u.lastname, u.firstname;
