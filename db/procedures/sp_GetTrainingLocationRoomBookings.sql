-- sp_GetTrainingLocationRoomBookings @location_id, @room_id, @training_id, @startDate, @endDate: the room bookings (of the rooms of a location, of a room,
-- of an event; each filter when given) whose time overlaps the period @startDate..@endDate, by start
SELECT b.id, b.id AS booking_id, b.room_id, r.title AS roomTitle, r.location_id, l.title AS locationTitle, b.training_id, i.title AS trainingTitle,
    b.startDate, b.endDate
FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
LEFT JOIN tblTrainingLocations l ON l.id = r.location_id LEFT JOIN vItemsCurrent i ON i.id = b.training_id
WHERE (@location_id IS NULL OR r.location_id = @location_id) AND (@room_id IS NULL OR b.room_id = @room_id)
    AND (@training_id IS NULL OR b.training_id = @training_id)
    AND (@startDate IS NULL OR ifnull(b.endDate, b.startDate) >= @startDate) AND (@endDate IS NULL OR b.startDate <= @endDate)
ORDER BY b.startDate, r.title;
