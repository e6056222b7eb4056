-- sp_SetTrainingTitleUserReservationStatus @userIds, @trainingTitleId: the users reserve a seat of a title (for an event to come); return status 1 when the title does not allow reservations
SELECT 1 AS [@RETURN_VALUE] WHERE NOT EXISTS (SELECT 1 FROM tblTrainingTitles WHERE id = @trainingTitleId AND allowReservation = 1);
INSERT OR IGNORE INTO tblTrainingTitleUserReservations (trainingTitle_id, user_id, created)
SELECT @trainingTitleId, u.id, getdate() FROM @userIds u
WHERE EXISTS (SELECT 1 FROM tblTrainingTitles WHERE id = @trainingTitleId AND allowReservation = 1);
