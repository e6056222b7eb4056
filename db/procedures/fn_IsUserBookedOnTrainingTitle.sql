-- fn_IsUserBookedOnTrainingTitle(@mandator_id, @trainingTitle_id, @user_id): how many events of a title (of @mandator_id or shared with it) the user holds
-- a seat of (booked, invited, confirmed) that have not ended yet; 0: none
SELECT COUNT(*) FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id
WHERE t.trainingTitle_id = @trainingTitle_id AND s.user_id = @user_id
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')
    AND t.isCancelled = 0 AND ifnull(t.endDate, t.startDate) >= getdate()
    AND (t.mandator_id = @mandator_id OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = t.trainingTitle_id AND m.mandator_id = @mandator_id))
