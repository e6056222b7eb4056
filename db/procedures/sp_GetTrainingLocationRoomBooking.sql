-- sp_GetTrainingLocationRoomBooking @booking_id: a room booking with its room, location and event
SELECT b.id, b.id AS booking_id, b.room_id, r.title AS roomTitle, r.location_id, l.title AS locationTitle, b.training_id, i.title AS trainingTitle,
    b.startDate, b.endDate
FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
LEFT JOIN tblTrainingLocations l ON l.id = r.location_id LEFT JOIN vItemsCurrent i ON i.id = b.training_id
WHERE b.id = @booking_id;
