-- sp_GetCountTrainingLocationAssignments @location_id, @room_id: what a location (or, with @room_id, a room) is assigned to, as the return status
-- (BOTrainingLocations.AssignmentType): 1 events (an event held there or a booking of its rooms), 2 media, 3 rooms (a location with rooms), 0 nothing
SELECT CASE
    WHEN EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
            WHERE r.id = @room_id OR (@room_id IS NULL AND r.location_id = @location_id))
        OR (@room_id IS NULL AND EXISTS (SELECT 1 FROM tblTrainings t WHERE t.trainingLocation_id = @location_id)) THEN 1
    WHEN EXISTS (SELECT 1 FROM tblTrainingLocationMedia m WHERE m.isDeleted = 0
            AND (m.room_id = @room_id OR (@room_id IS NULL AND m.location_id = @location_id))) THEN 2
    WHEN @room_id IS NULL AND EXISTS (SELECT 1 FROM tblTrainingLocationRooms r WHERE r.location_id = @location_id AND r.isDeleted = 0) THEN 3
    ELSE 0 END AS [@RETURN_VALUE];
