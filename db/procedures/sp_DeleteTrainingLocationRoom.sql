-- sp_DeleteTrainingLocationRoom @current_user_id, @room_id, @deleteConflict: deletes a room with its media (marked deleted, by @current_user_id); the
-- return status is the DeleteConflict: with @deleteConflict -1 (CheckConflict) only the check (fn_GetTrainingLocationDeleteConflict: 1 its media booked,
-- 2 the room booked, 3 both), and nothing is deleted when there is a conflict; any other @deleteConflict deletes, cancels those media and room bookings,
-- and returns 0 (None)
SELECT dbo.fn_GetTrainingLocationDeleteConflict(NULL, @room_id) AS [@conflict];
SELECT CASE WHEN @deleteConflict = -1 THEN @conflict ELSE 0 END AS [@RETURN_VALUE];
SELECT CASE WHEN @deleteConflict <> -1 OR @conflict = 0 THEN 1 ELSE 0 END AS [@delete];
DELETE FROM tblItemsMedia WHERE @delete = 1 AND media_id IN (SELECT id FROM tblTrainingLocationMedia WHERE room_id = @room_id);
DELETE FROM tblTrainingLocationRoomBookings WHERE @delete = 1 AND room_id = @room_id;
UPDATE tblTrainingLocationMedia SET isDeleted = 1, changed = getdate(), changedBy_user_id = @current_user_id
WHERE @delete = 1 AND room_id = @room_id AND isDeleted = 0;
UPDATE tblTrainingLocationRooms SET isDeleted = 1, changed = getdate(), changedBy_user_id = @current_user_id WHERE @delete = 1 AND id = @room_id;
