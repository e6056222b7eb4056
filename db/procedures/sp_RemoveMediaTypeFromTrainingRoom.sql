-- sp_RemoveMediaTypeFromTrainingRoom @room_id, @mediaType_id: the room no longer offers a media type (NULL: none)
DELETE FROM tblTrainingLocationRoomMediaTypes WHERE room_id = @room_id AND (@mediaType_id IS NULL OR mediaType_id = @mediaType_id);
