-- sp_RemoveHotelFromTrainingEvent @training_id, @hotel_id: takes a hotel from an event
DELETE FROM tblTrainingsHotels WHERE training_id = @training_id AND hotel_id = @hotel_id;
