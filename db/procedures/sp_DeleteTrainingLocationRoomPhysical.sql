-- sp_DeleteTrainingLocationRoomPhysical @room_id, @location_id, @deleteConflict: removes a room of the location @location_id for good with its media
-- (and their bookings for events), its media types, bookings and annotations; the return status is the DeleteConflict: with @deleteConflict -1
-- (CheckConflict) only the check (fn_GetTrainingLocationDeleteConflict: 1 its media booked, 2 the room booked, 3 both), and nothing is removed when there
-- is a conflict; any other @deleteConflict removes and returns 0 (None). A room of another location is left alone.
SELECT dbo.fn_GetTrainingLocationDeleteConflict(@location_id, @room_id) AS [@conflict];
SELECT CASE WHEN @deleteConflict = -1 THEN @conflict ELSE 0 END AS [@RETURN_VALUE];
SELECT CASE WHEN (@deleteConflict <> -1 OR @conflict = 0)
    AND EXISTS (SELECT 1 FROM tblTrainingLocationRooms WHERE id = @room_id AND location_id = @location_id) THEN 1 ELSE 0 END AS [@delete];
DELETE FROM tblItemsMedia WHERE @delete = 1 AND media_id IN (SELECT id FROM tblTrainingLocationMedia WHERE room_id = @room_id);
DELETE FROM tblTrainingLocationMedia WHERE @delete = 1 AND room_id = @room_id;
DELETE FROM tblTrainingLocationRoomBookings WHERE @delete = 1 AND room_id = @room_id;
DELETE FROM tblTrainingLocationRoomMediaTypes WHERE @delete = 1 AND room_id = @room_id;
DELETE FROM tblAnnotations WHERE @delete = 1 AND id IN (SELECT annotation_id FROM tblObjectsAnnotations WHERE object_id = @room_id);
DELETE FROM tblObjectsAnnotations WHERE @delete = 1 AND object_id = @room_id;
DELETE FROM tblTrainingLocationRooms WHERE @delete = 1 AND id = @room_id;
