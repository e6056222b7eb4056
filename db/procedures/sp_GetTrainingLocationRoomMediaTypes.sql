-- sp_GetTrainingLocationRoomMediaTypes @room_id, @language_id: the media types a room offers with their quantities
-- (@language_id: nothing to pick: the tables hold no texts of media types, only their ids, and the reader reads ids and quantities)
SELECT room_id, mediaType_id, quantity FROM tblTrainingLocationRoomMediaTypes WHERE room_id = @room_id ORDER BY mediaType_id;
