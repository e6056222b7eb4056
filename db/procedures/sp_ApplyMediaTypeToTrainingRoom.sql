-- sp_ApplyMediaTypeToTrainingRoom @room_id, @mediaType_id, @quantity: the room offers a quantity of a media type
INSERT OR REPLACE INTO tblTrainingLocationRoomMediaTypes (room_id, mediaType_id, quantity) VALUES (@room_id, @mediaType_id, ifnull(@quantity, 1));
