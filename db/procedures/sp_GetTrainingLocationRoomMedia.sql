-- sp_GetTrainingLocationRoomMedia @room_id, @language_id: the media of a room, by title (@language_id: nothing to pick: the media and their types
-- hold no texts per language)
SELECT id, id AS media_id, mandator_id, mediaType_id, location_id, room_id, title, description, quantity, manufacturer, serialNumber,
    supplier, purchaseYear, purchaseCost, inventoryNumber, otherLocation
FROM tblTrainingLocationMedia WHERE room_id = @room_id AND isDeleted = 0
ORDER BY title;
