-- sp_RemoveMediaFromItem @item_id, @mediaId: removes a medium (all media when none is given) booked for an item
DELETE FROM tblItemsMedia WHERE item_id = @item_id AND (@mediaId IS NULL OR media_id = @mediaId);
