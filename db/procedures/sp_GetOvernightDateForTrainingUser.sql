-- sp_GetOvernightDateForTrainingUser @training_id, @user_id: the overnight stay the user booked for the event (overnightStartDate, overnightEndDate, hotel_id)
SELECT n.training_id, n.user_id, n.required, n.nightStartDate AS overnightStartDate, n.nightEndDate AS overnightEndDate, n.hotel_id, h.title AS hotelTitle
FROM tblTrainingHostNightDates n LEFT JOIN tblHotels h ON h.id = n.hotel_id
WHERE n.training_id = @training_id AND n.user_id = @user_id;
