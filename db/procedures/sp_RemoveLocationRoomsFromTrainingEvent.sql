-- sp_RemoveLocationRoomsFromTrainingEvent @trainingId, @roomId: cancels the room bookings (NULL: all) of an event
DELETE FROM tblTrainingLocationRoomBookings WHERE training_id = @trainingId AND (@roomId IS NULL OR room_id = @roomId);
