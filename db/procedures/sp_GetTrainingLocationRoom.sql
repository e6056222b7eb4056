-- sp_GetTrainingLocationRoom @room_id: the room, with its location's title, mandator and status
SELECT r.id, r.id AS room_id, r.location_id, l.title AS locationTitle, l.mandator_id, l.status AS locationStatus, r.category_id, r.title, r.titleForLearners, r.maxParticipants,
    r.roomNumber, r.seatingType, r.status, r.contactPerson, r.roomCosts, r.sortOrder
FROM tblTrainingLocationRooms r LEFT JOIN tblTrainingLocations l ON l.id = r.location_id
WHERE r.id = @room_id AND r.isDeleted = 0;
