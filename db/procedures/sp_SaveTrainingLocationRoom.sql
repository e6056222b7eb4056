-- sp_SaveTrainingLocationRoom @room_id, @location_id, @category_id, @title, @titleForLearners, @maxParticipants, @roomNumber, @seatingType, @status, @contactPerson, @roomCosts, @sortOrder, @current_user_id: creates or changes a room of a location
INSERT OR IGNORE INTO tblTrainingLocationRooms (id, location_id) VALUES (@room_id, @location_id);
UPDATE tblTrainingLocationRooms SET location_id = @location_id, category_id = @category_id, title = @title, titleForLearners = @titleForLearners,
    maxParticipants = @maxParticipants, roomNumber = @roomNumber, seatingType = @seatingType, status = ifnull(@status, 0),
    contactPerson = @contactPerson, roomCosts = @roomCosts, sortOrder = ifnull(@sortOrder, 0), changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @room_id;
