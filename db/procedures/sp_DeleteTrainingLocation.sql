-- sp_DeleteTrainingLocation @current_user_id, @location_id, @deleteConflict: deletes a location with its rooms and media (marked deleted, by
-- @current_user_id); the return status is the DeleteConflict: with @deleteConflict -1 (CheckConflict) only the check (fn_GetTrainingLocationDeleteConflict:
-- 1 media booked, 2 rooms booked, 3 both), and nothing is deleted when there is a conflict; any other @deleteConflict (the user accepted the conflict)
-- deletes, cancels those media and room bookings, and returns 0 (None)
SELECT dbo.fn_GetTrainingLocationDeleteConflict(@location_id, NULL) AS [@conflict];
SELECT CASE WHEN @deleteConflict = -1 THEN @conflict ELSE 0 END AS [@RETURN_VALUE];
SELECT CASE WHEN @deleteConflict <> -1 OR @conflict = 0 THEN 1 ELSE 0 END AS [@delete];
DELETE FROM tblItemsMedia WHERE @delete = 1 AND media_id IN (SELECT m.id FROM tblTrainingLocationMedia m
    LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id WHERE m.location_id = @location_id OR r.location_id = @location_id);
DELETE FROM tblTrainingLocationRoomBookings WHERE @delete = 1 AND room_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id);
UPDATE tblTrainingLocationMedia SET isDeleted = 1, changed = getdate(), changedBy_user_id = @current_user_id
WHERE @delete = 1 AND isDeleted = 0
    AND (location_id = @location_id OR room_id IN (SELECT id FROM tblTrainingLocationRooms WHERE location_id = @location_id));
UPDATE tblTrainingLocationRooms SET isDeleted = 1, changed = getdate(), changedBy_user_id = @current_user_id
WHERE @delete = 1 AND location_id = @location_id AND isDeleted = 0;
UPDATE tblTrainingLocations SET isDeleted = 1, changed = getdate(), changedBy_user_id = @current_user_id WHERE @delete = 1 AND id = @location_id;
