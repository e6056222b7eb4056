-- sp_GetMediaForItem @item_id: the media booked for an item (event) with their quantities
SELECT im.media_id, im.item_id, im.quantity, m.title, m.mediaType_id, m.location_id, m.room_id
FROM tblItemsMedia im JOIN tblTrainingLocationMedia m ON m.id = im.media_id
WHERE im.item_id = @item_id ORDER BY m.title;
