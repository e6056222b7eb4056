-- sp_SaveTrainingLocation @location_id, @mandator_id, @title, @titleForLearners, @lockbox, @phoneNumber, @faxNumber, @email, @homepage, @contactPerson, @info, @comment, @timeToCancel, @status, @sortOrder, @addressId, @parkingAddressId, @current_user_id: creates or changes a training location
INSERT OR IGNORE INTO tblTrainingLocations (id, mandator_id, created, createdBy_user_id) VALUES (@location_id, @mandator_id, getdate(), @current_user_id);
UPDATE tblTrainingLocations SET mandator_id = @mandator_id, title = @title, titleForLearners = @titleForLearners, lockbox = @lockbox,
    phoneNumber = @phoneNumber, faxNumber = @faxNumber, email = @email, homepage = @homepage, contactPerson = @contactPerson,
    info = @info, comment = @comment, timeToCancel = ifnull(@timeToCancel, 0), status = ifnull(@status, 0),
    sortOrder = ifnull(@sortOrder, sortOrder), address_id = ifnull(@addressId, address_id),
    parkingAddress_id = ifnull(@parkingAddressId, parkingAddress_id), changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @location_id;
