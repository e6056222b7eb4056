-- sp_GetTrainingUserExpectations @training_id, @user_id: the expectations the participants (or the one user) gave when they booked the event
SELECT s.user_id, u.descUserCn AS logon, u.firstname, u.lastname, s.expectations, s.reason, s.statusCode, s.actionTime
FROM vUserTrainingLastStatus s JOIN tableUsers u ON u.intUserCn = s.user_id
WHERE s.training_id = @training_id AND (@user_id IS NULL OR s.user_id = @user_id)
    AND s.statusCode IN ('S27_IS_WAITING', 'S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
ORDER BY u.lastname, u.firstname;
