-- sp_SaveTrainingLocationMedia @media_id, @mandator_id, @current_user_id, @mediaType_id, @location_id, @room_id, @title, @description, @quantity, @manufacturer, @serialNumber, @supplier, @purchaseYear, @purchaseCost, @inventoryNumber, @otherLocation: creates or changes a medium (equipment) of a location or room
INSERT OR IGNORE INTO tblTrainingLocationMedia (id, mandator_id) VALUES (@media_id, @mandator_id);
UPDATE tblTrainingLocationMedia SET mandator_id = @mandator_id, mediaType_id = @mediaType_id, location_id = @location_id, room_id = @room_id,
    title = @title, description = @description, quantity = ifnull(@quantity, 1), manufacturer = @manufacturer, serialNumber = @serialNumber,
    supplier = @supplier, purchaseYear = @purchaseYear, purchaseCost = @purchaseCost, inventoryNumber = @inventoryNumber,
    otherLocation = @otherLocation, changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @media_id;
