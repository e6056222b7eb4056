-- fn_GetTrainingLocationDeleteConflict(@location_id, @room_id): what stands against deleting a room (@room_id) or a whole location (@room_id NULL), as
-- BOTrainingLocations.DeleteConflict: 1 its media are booked for events, 2 its rooms are booked for events, 3 both, 0 nothing
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblItemsMedia im JOIN tblTrainingLocationMedia m ON m.id = im.media_id
            LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id
            WHERE m.room_id = @room_id OR (@room_id IS NULL AND (m.location_id = @location_id OR r.location_id = @location_id))) THEN 1 ELSE 0 END
    + CASE WHEN EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
            WHERE r.id = @room_id OR (@room_id IS NULL AND r.location_id = @location_id)) THEN 2 ELSE 0 END
