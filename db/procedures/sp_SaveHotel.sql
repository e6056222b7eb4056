-- sp_SaveHotel @hotel_id, @mandator_id, @currentUser_id, @title, @titleForLearners, @lockbox, @phoneNumber, @faxNumber, @email, @homepage, @contactPerson, @status, @info, @comment, @package, @singleRoom, @doubleRoom, @lunchPackage, @dinnerPackage, @iban, @swift, @timeToCancel, @address_id, @parkingAddress_id: creates or changes a hotel
INSERT OR IGNORE INTO tblHotels (id, mandator_id, created, createdBy_user_id) VALUES (@hotel_id, @mandator_id, getdate(), @currentUser_id);
UPDATE tblHotels SET mandator_id = @mandator_id, title = @title, titleForLearners = @titleForLearners, lockbox = @lockbox,
    phoneNumber = @phoneNumber, faxNumber = @faxNumber, email = @email, homepage = @homepage, contactPerson = @contactPerson,
    status = ifnull(@status, 0), info = @info, comment = @comment, package = @package, singleRoom = @singleRoom, doubleRoom = @doubleRoom,
    lunchPackage = @lunchPackage, dinnerPackage = @dinnerPackage, iban = @iban, swift = @swift, timeToCancel = ifnull(@timeToCancel, 0),
    address_id = @address_id, parkingAddress_id = @parkingAddress_id, changed = getdate(), changedBy_user_id = @currentUser_id
WHERE id = @hotel_id;
