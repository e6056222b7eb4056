-- sp_GetTrainingLocationMedia @media_id: the medium
SELECT id, id AS media_id, mandator_id, mediaType_id, location_id, room_id, title, description, quantity, manufacturer, serialNumber,
    supplier, purchaseYear, purchaseCost, inventoryNumber, otherLocation
FROM tblTrainingLocationMedia WHERE id = @media_id AND isDeleted = 0;
