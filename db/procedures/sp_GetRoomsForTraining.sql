-- sp_GetRoomsForTraining @training_id: the rooms booked for an event
SELECT b.id AS booking_id, b.room_id, r.title, r.titleForLearners, r.roomNumber, r.maxParticipants, r.location_id,
    l.title AS locationTitle, b.startDate, b.endDate
FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
LEFT JOIN tblTrainingLocations l ON l.id = r.location_id
WHERE b.training_id = @training_id ORDER BY r.sortOrder, r.title;
