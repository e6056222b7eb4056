-- sp_DeleteTrainingLocationPhysical @location_id, @deleteConflict: removes a location for good with its rooms (their media types, bookings and
-- annotations), its and its rooms' media (and their bookings for events) and its annotations; the return status is the DeleteConflict: with
-- @deleteConflict -1 (CheckConflict) only the check (fn_GetTrainingLocationDeleteConflict: 1 media booked, 2 rooms booked, 3 both), and nothing is removed
-- when there is a conflict; any other @deleteConflict removes and returns 0 (None)
SELECT dbo.fn_GetTrainingLocationDeleteConflict(@location_id, NULL) AS [@conflict];
SELECT CASE WHEN @deleteConflict = -1 THEN @conflict ELSE 0 END AS [@RETURN_VALUE];
SELECT CASE WHEN @deleteConflict <> -1 OR @conflict = 0 THEN 1 ELSE 0 END AS [@delete];
DELETE FROM tblItemsMedia WHERE @delete = 1 AND media_id IN (SELECT m.id FROM tblTrainingLocationMedia m
    LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id WHERE m.location_id = @location_id OR r.location_id = @location_id);
DELETE FROM tblTrainingLocationMedia WHERE @delete = 1
    AND (location_id = @location_id OR room_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id));
DELETE FROM tblTrainingLocationRoomBookings WHERE @delete = 1 AND room_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id);
DELETE FROM tblTrainingLocationRoomMediaTypes WHERE @delete = 1 AND room_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id);
DELETE FROM tblAnnotations WHERE @delete = 1 AND id IN (SELECT annotation_id FROM tblObjectsAnnotations
    WHERE object_id = @location_id OR object_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id));
DELETE FROM tblObjectsAnnotations WHERE @delete = 1
    AND (object_id = @location_id OR object_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id));
DELETE FROM tblTrainingLocationRooms WHERE @delete = 1 AND location_id = @location_id;
DELETE FROM tblTrainingLocations WHERE @delete = 1 AND id = @location_id;
