-- sp_DeleteTrainingLocationRoomBooking @booking_id: cancels a room booking
DELETE FROM tblTrainingLocationRoomBookings WHERE id = @booking_id;
