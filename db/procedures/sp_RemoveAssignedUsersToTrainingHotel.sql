-- sp_RemoveAssignedUsersToTrainingHotel @training_id, @hotel_id: takes the participants out of a hotel of an event
DELETE FROM tblTrainingsHotelsUsers WHERE training_id = @training_id AND hotel_id = @hotel_id;
UPDATE tblTrainingHostNightDates SET hotel_id = NULL WHERE training_id = @training_id AND hotel_id = @hotel_id;
