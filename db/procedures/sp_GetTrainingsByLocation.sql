-- sp_GetTrainingsByLocation @mandator_id, @location_id, @assignedRoom_id, @assignedExceptRoom_id: the events (of @mandator_id, when given) held at a
-- location (its location, or a booking of one of its rooms); with @assignedRoom_id only those with a booking of that room, with @assignedExceptRoom_id
-- only those with a booking of another room of the location than that one; by start
SELECT t.id, t.id AS training_id, t.mandator_id, i.title, t.trainingTitle_id, t.startDate, t.endDate, t.trainingLocation_id, t.isCancelled
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE (@mandator_id IS NULL OR t.mandator_id = @mandator_id)
    AND (@location_id IS NULL OR t.trainingLocation_id = @location_id OR EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b
        JOIN tblTrainingLocationRooms r ON r.id = b.room_id WHERE b.training_id = t.id AND r.location_id = @location_id))
    AND (@assignedRoom_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b WHERE b.training_id = t.id AND b.room_id = @assignedRoom_id))
    AND (@assignedExceptRoom_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
        WHERE b.training_id = t.id AND b.room_id <> @assignedExceptRoom_id AND (@location_id IS NULL OR r.location_id = @location_id)))
ORDER BY t.startDate;
