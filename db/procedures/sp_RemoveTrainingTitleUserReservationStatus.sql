-- sp_RemoveTrainingTitleUserReservationStatus @userIds, @trainingTitleId: takes back the users' reservations of a title
DELETE FROM tblTrainingTitleUserReservations WHERE trainingTitle_id = @trainingTitleId AND user_id IN (SELECT id FROM @userIds);
