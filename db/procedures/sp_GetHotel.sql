-- sp_GetHotel @hotel_id: the hotel
SELECT id, id AS hotel_id, mandator_id, title, titleForLearners, lockbox, phoneNumber, faxNumber, email, homepage, contactPerson, status,
    info, comment, package, singleRoom, doubleRoom, lunchPackage, dinnerPackage, iban, swift, timeToCancel, address_id, parkingAddress_id
FROM tblHotels WHERE id = @hotel_id AND isDeleted = 0;
