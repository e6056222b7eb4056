-- sp_GetTrainingLocationRooms @mandator_id, @location_id, @status, @language_id, @startDate, @endDate: the rooms (of the locations of @mandator_id; NULL:
-- of all mandators) of a location (NULL: of all), with @status only rooms of that status; with @startDate / @endDate only the rooms that are free then
-- (no booking overlapping the period); by location, sort order and title (@language_id: nothing to pick: rooms hold no texts per language)
SELECT r.id, r.id AS room_id, r.location_id, l.title AS locationTitle, l.mandator_id, r.category_id, r.title, r.titleForLearners, r.maxParticipants,
    r.roomNumber, r.seatingType, r.status, r.contactPerson, r.roomCosts, r.sortOrder
FROM tblTrainingLocationRooms r JOIN tblTrainingLocations l ON l.id = r.location_id
WHERE r.isDeleted = 0 AND l.isDeleted = 0
    AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id)
    AND (@location_id IS NULL OR r.location_id = @location_id)
    AND (@status IS NULL OR r.status = @status)
    AND (@startDate IS NULL AND @endDate IS NULL OR NOT EXISTS (SELECT 1 FROM tblTrainingLocationRoomBookings b WHERE b.room_id = r.id
        AND (@endDate IS NULL OR b.startDate < @endDate) AND (@startDate IS NULL OR ifnull(b.endDate, b.startDate) > @startDate)))
ORDER BY l.title, r.sortOrder, r.title;
