-- sp_GetMediaTrainingLocation @media_id: where a medium is assigned: to a room (room_id, with the room's location) or to a location directly
-- (assignment 1 location, 2 room)
SELECT m.id AS media_id, CAST(ifnull(r.location_id, m.location_id) AS uniqueidentifier) AS location_id, l.title AS locationTitle, m.room_id, r.title AS roomTitle,
    CASE WHEN m.room_id IS NOT NULL THEN 2 ELSE 1 END AS assignment
FROM tblTrainingLocationMedia m LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id
LEFT JOIN tblTrainingLocations l ON l.id = ifnull(r.location_id, m.location_id)
WHERE m.id = @media_id AND m.isDeleted = 0;
