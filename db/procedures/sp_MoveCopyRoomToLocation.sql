-- sp_MoveCopyRoomToLocation @user_id, @room_id, @location_id, @copy: moves a room (with its media) into another location, or with @copy 1 copies it
-- there (a new room with the same data, media types and media, by @user_id); return status 1 when the room or the location does not exist
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainingLocationRooms WHERE id = @room_id AND isDeleted = 0)
    AND EXISTS (SELECT 1 FROM tblTrainingLocations WHERE id = @location_id AND isDeleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
SELECT CASE WHEN @RETURN_VALUE = 0 AND ifnull(@copy, 0) = 1 THEN newid() END AS [@newRoom_id];
INSERT INTO tblTrainingLocationRooms (id, location_id, category_id, title, titleForLearners, maxParticipants, roomNumber, seatingType, status,
    contactPerson, roomCosts, sortOrder, changed, changedBy_user_id)
SELECT @newRoom_id, @location_id, category_id, title, titleForLearners, maxParticipants, roomNumber, seatingType, status, contactPerson, roomCosts,
    sortOrder, getdate(), @user_id
FROM tblTrainingLocationRooms WHERE id = @room_id AND @newRoom_id IS NOT NULL;
INSERT INTO tblTrainingLocationRoomMediaTypes (room_id, mediaType_id, quantity)
SELECT @newRoom_id, mediaType_id, quantity FROM tblTrainingLocationRoomMediaTypes WHERE room_id = @room_id AND @newRoom_id IS NOT NULL;
INSERT INTO tblTrainingLocationMedia (id, mandator_id, location_id, room_id, mediaType_id, title, description, quantity, manufacturer, serialNumber,
    supplier, purchaseYear, purchaseCost, inventoryNumber, otherLocation, changed, changedBy_user_id)
SELECT newid(), mandator_id, @location_id, @newRoom_id, mediaType_id, title, description, quantity, manufacturer, serialNumber, supplier, purchaseYear,
    purchaseCost, inventoryNumber, otherLocation, getdate(), @user_id
FROM tblTrainingLocationMedia WHERE room_id = @room_id AND isDeleted = 0 AND @newRoom_id IS NOT NULL;
UPDATE tblTrainingLocationMedia SET location_id = @location_id, changed = getdate(), changedBy_user_id = @user_id
WHERE room_id = @room_id AND @RETURN_VALUE = 0 AND ifnull(@copy, 0) = 0;
UPDATE tblTrainingLocationRooms SET location_id = @location_id, changed = getdate(), changedBy_user_id = @user_id
WHERE id = @room_id AND @RETURN_VALUE = 0 AND ifnull(@copy, 0) = 0;
