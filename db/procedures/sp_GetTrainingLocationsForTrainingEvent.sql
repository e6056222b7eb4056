-- sp_GetTrainingLocationsForTrainingEvent @trainingId: where an event takes place: one row per booked room (with its location), or, when no room is
-- booked, one row for the event's location (room columns NULL); with the location's address
SELECT l.id AS location_id, l.title, l.titleForLearners, l.phoneNumber, l.email, l.homepage, l.contactPerson, l.info, l.address_id,
    a.streetname, a.zipcode, a.town, a.country, r.id AS room_id, r.title AS roomTitle, r.titleForLearners AS roomTitleForLearners, r.roomNumber,
    b.startDate, b.endDate
FROM tblTrainingLocationRoomBookings b JOIN tblTrainingLocationRooms r ON r.id = b.room_id
JOIN tblTrainingLocations l ON l.id = r.location_id LEFT JOIN tblAddresses a ON a.id = l.address_id
WHERE b.training_id = @trainingId
UNION ALL
SELECT l.id, l.title, l.titleForLearners, l.phoneNumber, l.email, l.homepage, l.contactPerson, l.info, l.address_id,
    a.streetname, a.zipcode, a.town, a.country, NULL, NULL, NULL, NULL, t.startDate, t.endDate
FROM tblTrainings t JOIN tblTrainingLocations l ON l.id = t.trainingLocation_id LEFT JOIN tblAddresses a ON a.id = l.address_id
WHERE t.id = @trainingId AND NOT EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b WHERE b.training_id = t.id)
ORDER BY 2, 15;
