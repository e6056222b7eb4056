-- sp_GetMediaForItem @item_id: the media booked for an item (an appointment, a training) and how many of each
SELECT media_id, quantity FROM tblItemsMedia WHERE item_id = @item_id ORDER BY media_id;
