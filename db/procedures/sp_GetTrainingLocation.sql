-- sp_GetTrainingLocation @location_id: the training location
SELECT id, id AS location_id, mandator_id, title, titleForLearners, lockbox, phoneNumber, faxNumber, email, homepage, contactPerson,
    info, comment, timeToCancel, status, sortOrder, address_id, address_id AS addressId, parkingAddress_id, parkingAddress_id AS parkingAddressId
FROM tblTrainingLocations WHERE id = @location_id AND isDeleted = 0;
