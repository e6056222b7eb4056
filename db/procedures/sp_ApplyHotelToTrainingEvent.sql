-- sp_ApplyHotelToTrainingEvent @hotel_id, @training_id, @sortOrder: adds a hotel to an event; return status 1 when it is there already
SELECT 1 AS [@RETURN_VALUE] WHERE EXISTS (SELECT 1 FROM tblTrainingsHotels WHERE training_id = @training_id AND hotel_id = @hotel_id);
INSERT OR IGNORE INTO tblTrainingsHotels (training_id, hotel_id, sortOrder) VALUES (@training_id, @hotel_id, ifnull(@sortOrder, 1));
