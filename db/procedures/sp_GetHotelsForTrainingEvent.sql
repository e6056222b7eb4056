-- sp_GetHotelsForTrainingEvent @training_id, @user_id: the hotels of an event in order (with user_id: only the hotel the user stays in)
SELECT th.hotel_id, th.training_id, th.sortOrder, h.title, h.titleForLearners, h.phoneNumber, h.email, h.homepage, h.address_id, h.parkingAddress_id
FROM tblTrainingsHotels th JOIN tblHotels h ON h.id = th.hotel_id
WHERE th.training_id = @training_id
    AND (@user_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsHotelsUsers hu WHERE hu.training_id = th.training_id AND hu.hotel_id = th.hotel_id AND hu.user_id = @user_id))
ORDER BY th.sortOrder;
