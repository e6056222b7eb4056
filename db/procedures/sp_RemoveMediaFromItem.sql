-- sp_RemoveMediaFromItem @item_id, @mediaId: cancels the booking of a medium (NULL: all media) for an item
DELETE FROM tblItemsMedia WHERE item_id = @item_id AND (@mediaId IS NULL OR media_id = @mediaId);
