-- sp_BookLocationRoomForTraining @room_id, @training_id, @booking_id OUTPUT: books a room for the time of an event; booking_id stays NULL when the room is booked for another event at an overlapping time
SELECT NULL AS [@booking_id];
SELECT newid() AS [@booking_id]
FROM tblTrainings t
WHERE t.id = @training_id AND NOT EXISTS (
    SELECT 1 FROM tblTrainingLocationRoomBookings b
    WHERE b.room_id = @room_id AND b.training_id <> @training_id
        AND b.startDate < ifnull(t.endDate, t.startDate) AND ifnull(b.endDate, b.startDate) > t.startDate);
INSERT INTO tblTrainingLocationRoomBookings (id, room_id, training_id, startDate, endDate)
SELECT @booking_id, @room_id, t.id, t.startDate, t.endDate FROM tblTrainings t WHERE t.id = @training_id AND @booking_id IS NOT NULL;
